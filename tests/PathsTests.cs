/*
 * Tests the interpreter-location setting and the packed interpreter, each against folders of its
 * own. xUnit builds a new PathsTests for every test, so the constructor points both Application
 * folders at fresh temporary directories. No test then sees another's settings file or extracted
 * files.
 */
using System.IO;
using dralavex.Example;
using UnityEngine;
using Xunit;

namespace dralavex.Tests {
	public class PathsTests {
		static string NewFolder() => Directory.CreateTempSubdirectory("dralavex-").FullName;

		public PathsTests() {
			Application.streamingAssetsPath = NewFolder();
			Application.persistentDataPath = NewFolder();
		}

		[Fact]
		public void SettingsAreWrittenWhenMissingThenReadWithPersistentPathExpanded() {
			PythonPaths.LoadPythonLocation();
			Assert.True(File.Exists(HostPython.SettingsFile));
			// No settings file existed, so loading writes one and the DLL path falls back to the
			// embedded interpreter under installationParentDirectory.
			Assert.Equal(PythonPaths.installationParentDirectory + @"\python-3.9.6-embed-amd64\python39.dll", PythonPaths.k_DllLocation);

			File.WriteAllText(HostPython.SettingsFile, "{\"pythonPath\":\"%PERSISTENTDATAPATH%/py\",\"pythonDll\":\"/lib/libpython3.so\"}");
			PythonPaths.LoadPythonLocation();
			Assert.Equal(Application.persistentDataPath + "/py", PythonPaths.k_InterperterLocation);
			Assert.Equal("/lib/libpython3.so", PythonPaths.k_DllLocation);
		}

		[Fact]
		public void CompressedInterpreterIsExtractedOnlyOnce() {
			var folder = NewFolder();
			var interpreter = Directory.CreateDirectory(Path.Combine(folder, "python-3.9.6-embed-amd64")).FullName;
			File.WriteAllText(Path.Combine(interpreter, "python39.dll"), "dll");

			PythonExtractor.CompressPython(folder);

			Assert.True(PythonExtractor.ExtractPython());
			Assert.Equal("dll", File.ReadAllText(
				Path.Combine(PythonPaths.installationParentDirectory, "python-3.9.6-embed-amd64", "python39.dll")));
			// A second extraction into the same folders returns false; fresh, empty folders below
			// do as well.
			Assert.False(PythonExtractor.ExtractPython());

			Application.persistentDataPath = NewFolder();
			Application.streamingAssetsPath = NewFolder();
			Assert.False(PythonExtractor.ExtractPython());
		}
	}
}
