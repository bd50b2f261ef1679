using System.IO;
using System.Linq;
using System.Text.Json;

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

		public static void WriteSettings(string settingsFile, string pythonDll, string pythonPath) {
			File.WriteAllText(settingsFile, JsonSerializer.Serialize(new { pythonPath, pythonDll }));
		}
	}
}
