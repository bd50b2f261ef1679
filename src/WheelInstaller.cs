/*
 * Installs bundled pip wheels into the embedded interpreter and checks for them, both exposed as
 * console commands. Each install launches cmd.exe in the interpreter folder, runs pip offline
 * against a wheel path relative to that folder, waits for it to exit and logs the exit code. The
 * check needs a running engine and looks for the installed packages under Lib\site-packages.
 */
using Debug = UnityEngine.Debug;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Filament.Debugging;
using Python.Runtime;
    
namespace dralavex {
    [Obsolete]
    public static class WheelInstaller {
        /// <summary>
        /// With -f ./ and --no-index, pip looks only in the working directory; --no-deps skips
        /// dependency resolution and --force-reinstall replaces any installed copy.
        /// </summary>
        static string k_installCommand(string path) =>
            $@"/c python -m pip install {path} -f ./ --no-index --no-deps --force-reinstall"; 

        public static void InstallSetupTools() => InstallWheel(@"setuptools-dependencies\setuptools-57.0.0-py3-none-any.whl", "setuptools");
        public static void InstallPycparserWheel() => InstallWheel(@"pythonnet-dependencies\pycparser-2.20-py2.py3-none-any.whl", "pycparser");
        public static void InstallPythonnetWheel() => InstallWheel(@"pythonnet-dependencies\pythonnet-2.5.2-cp39-cp39-win_amd64.whl", "python.net");

        [Command("install-wheels", "Install all python dependencies")]
        public static void InstallAllWheels() {
            // Installed one at a time in this order, each waiting for its process to exit; a
            // failed install is only logged and does not stop the later ones.
            InstallSetupTools();
            InstallPycparserWheel();
            InstallPythonnetWheel();
		}

        public static void InstallWheel(string relativePathOfWhl, string wheelName) {
            // Start the child process.
            Process p = new Process();
            // Redirect the output stream of the child process.
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = "cmd.exe";
            info.WorkingDirectory = PythonPaths.k_InterperterLocation;
            info.Arguments = k_installCommand(relativePathOfWhl);
            // With shell execution the console output is not redirected, so only the exit code
            // comes back to this code.
            info.UseShellExecute = true;
            p.StartInfo = info;
            p.Start();
            p.WaitForExit();
            Debug.Log($"[PythonWheelInstaller: {wheelName}] Status: {p.ExitCode}");
            p.Close();
        }

        /// <summary>
        /// Checks to see if all the wheels are installed into the python interpreter.
        /// Not the best way of doing, but we currently don't have a great way of installing them, or checking if they are installed.
        /// </summary>
        /// <returns></returns>
        [Command("check-wheels", "Check that python dependencies are installed")]
        public static bool CheckWheelInstallation() {
            if (!PythonEngine.IsInitialized) {
                return false;
            }

            using (Py.GIL()) {
                try {
                    dynamic setuptools = Py.Import("setuptools");
                    dynamic clr = Py.Import("clr");
                    
                    // Any exception, including a failed import of setuptools or clr, yields false;
                    // the folder checks then require Python.Runtime.dll among the files and
                    // setuptools and pycparser among the subfolder names in site-packages.
                    var sitePackage = PythonPaths.k_InterperterLocation + @"\Lib\site-packages";

                    if (!Directory.GetFiles(sitePackage).Any(s => s.Contains("Python.Runtime.dll"))) {
                        return false;
                    }

                    var subDir = Directory.GetDirectories(sitePackage);
                    
                    if(!subDir.Any(s => s.Contains("setuptools"))) {
                        return false;
                    }
                    
                    if(!subDir.Any(s => s.Contains("pycparser"))) {
                        return false;
                    }
                    
                    return true;
                } catch (Exception) {
                    return false;
                }
            }
        }
    }
}
