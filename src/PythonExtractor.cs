/*
 * Unpacks a bundled Python installation from a zip in the streaming assets folder into the
 * persistent-data interpreter folder, and can pack a folder back into that zip. ExtractPython
 * skips the unzip when a matching interpreter folder already exists, so a false result covers both
 * that case and any failure, while true means a fresh extraction ran.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Debug = UnityEngine.Debug;
using Filament.Debugging;
using UnityEngine;

namespace dralavex {
    public static class PythonExtractor {
        static string k_CompressedSrc = @"\Python\Installation-DoNotModify\PythonInstallation.zip";

        static string compressedSrc => Application.streamingAssetsPath + k_CompressedSrc;
        static string uncompressedDest => PythonPaths.installationParentDirectory;

        public static bool ExtractPython() {
            try {
                EnsureDirectory(uncompressedDest);
                // Matches any subfolder whose full path contains the embed folder name, so a
                // partial or renamed copy with that text still counts as installed.
                if (Directory.GetDirectories(uncompressedDest).Any(s => s.Contains("python-3.9.6-embed-amd64"))) {
                    return false;
                }
                // Any failure here, such as a missing archive, is logged and reported as false.
                ZipFile.ExtractToDirectory(compressedSrc, uncompressedDest);
                return true;
            }
            catch (Exception e) {
                Debug.LogError($"[PythonExtractor] Could not extract Python: {e.Message}");
                return false;
            }
        }
        
        public static void CompressPython(string uncompressedSrc) {
            EnsureDirectory(uncompressedSrc);
            ZipFile.CreateFromDirectory(uncompressedSrc, compressedSrc);
        }
        
        public static void EnsureDirectory(string path) {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }
        
        /// <summary>
        /// Creates only the parent directory chain of the path; the file itself is not created.
        /// </summary>
        public static void EnsureFile(string path) {
            var fileInfo = new FileInfo(path);
            fileInfo.Directory.Create();
        }
    }
}
