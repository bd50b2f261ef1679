/*
 * Resolves where the Python DLL and interpreter folder live, plus fixed script-library, template
 * and documentation paths under streaming assets. The DLL and interpreter locations are read
 * lazily from a JSON file on first access and cached in static fields; if that file is missing,
 * the defaults are written to it and used. The %PERSISTENTDATAPATH% token in either stored path is
 * replaced with Unity's persistent data path.
 */
using System;
using System.IO;
using UnityEngine;

namespace dralavex {
    public static class PythonPaths {
        public static string LibPath => Application.streamingAssetsPath + @"\Dralavex\python\Lib";
        public static string TemplatePath => Application.streamingAssetsPath + @"\Dralavex\python\script_template.py";
        public static string DocPath => Application.streamingAssetsPath + @"\Dralavex\Documentation\html\index.html";

        /// <summary>
        /// Both defaults point inside installationParentDirectory, the folder PythonExtractor
        /// unzips into, so a fresh extraction matches them.
        /// </summary>
        private static PathData k_DefaultPathData = new() {
            pythonPath = @"%PERSISTENTDATAPATH%\python\Interpreter-ModifyWithCare\python-3.9.6-embed-amd64",
            pythonDll = @"%PERSISTENTDATAPATH%\python\Interpreter-ModifyWithCare\python-3.9.6-embed-amd64\python39.dll"
        };

		static string pathPath => Application.streamingAssetsPath + @"\Python\python-location.json";
		
		public static string installationParentDirectory => Application.persistentDataPath + @"\python\Interpreter-ModifyWithCare";
		
		public static string k_DllLocation { get {
			if (dllLocation == null) {
				LoadPythonLocation();
            }
			return dllLocation;
		} }		
		public static string k_InterperterLocation { get {
			if (interpreterLocation == null) {
				LoadPythonLocation();
			}

			return interpreterLocation;
		} }
		/// <summary>
		/// The interpreter folder doubles as the value assigned to PythonEngine.PythonPath.
		/// </summary>
		public static string k_PythonPath => k_InterperterLocation;		

		static string dllLocation = null;
		static string interpreterLocation = null;
		
		/// <summary>
		/// Each call rereads the JSON and overwrites both cached locations, so calling it again
		/// picks up edits made to the file.
		/// </summary>
		public static void LoadPythonLocation() {
			PathData fileContents;
			if (!File.Exists(pathPath)) {
				var fileInfo = new FileInfo(pathPath);
				fileInfo.Directory.Create();
				var serializedJson = JsonUtility.ToJson(k_DefaultPathData, true);
				File.WriteAllText(pathPath, serializedJson);
				fileContents = k_DefaultPathData;
			}
			else {
				var serializedJson = File.ReadAllText(pathPath);
				if (serializedJson != null) {
					fileContents = JsonUtility.FromJson<PathData>(serializedJson);
				}
				else {
					fileContents = k_DefaultPathData;
				}
			}

            dllLocation = fileContents.pythonDll.Replace("%PERSISTENTDATAPATH%", Application.persistentDataPath);
            interpreterLocation = fileContents.pythonPath.Replace("%PERSISTENTDATAPATH%", Application.persistentDataPath);
		}

		[Serializable]
		private struct PathData {
			public string pythonPath;
			public string pythonDll;
		}
	}
}
