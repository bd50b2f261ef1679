using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace dralavex.Example {
	/// <summary>
	/// The game build's part for the interpreter setting, on this machine: python-location.json
	/// names the system's libpython3 and its folder, found at run time.
	/// </summary>
	public static class HostPython {
		public static string FindLibPython() =>
			new[] { "/usr/lib" }.Concat(Directory.GetDirectories("/usr/lib", "*-linux-*"))
				.SelectMany(dir => Directory.GetFiles(dir, "libpython3*.so.1.0"))
				.OrderByDescending(file => file)
				.FirstOrDefault();

		/// <summary>
		/// Where PythonPaths reads the setting.
		/// </summary>
		public static string SettingsFile => Application.streamingAssetsPath + @"\Python\python-location.json";

		public static void WriteSettings(string pythonDll, string pythonPath) {
			Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
			File.WriteAllText(SettingsFile, JsonSerializer.Serialize(new { pythonPath, pythonDll }));
		}
	}
}
