using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BeauRoutine;
using Filament.Debugging;
using FilamentConsoleMenu.Workspaces.Monitor.MonitorViewController;
using UnityEngine;

namespace dralavex.Example {
	/// <summary>
	/// Plays the host's part: the game build's interpreter setting, the monitor's calls through
	/// IScriptingRuntime, the frames, the debug console's commands and the player quitting.
	/// </summary>
	static class Program {
		static int Main(string[] args) {
			if (args.Length != 1) {
				Console.Error.WriteLine("usage: example SCRIPT.py | check-wheels | install-wheels");
				return 2;
			}

			if (!File.Exists(HostPython.SettingsFile) && HostPython.FindLibPython() is string libPython) {
				HostPython.WriteSettings(libPython, Path.GetDirectoryName(libPython));
			}

			IScriptingRuntime runtime = new PythonRuntime.I();
			runtime.Initialize(Console.WriteLine, error => Console.Error.WriteLine($"{error.message}\n{error.fullText}"));
			if (!runtime.IsInitialized) {
				Console.Error.WriteLine($"Python did not start: set pythonDll and pythonPath in {HostPython.SettingsFile}");
				return 1;
			}

			var status = args[0].EndsWith(".py") ? RunScript(runtime, args[0]) : RunCommand(args[0]);
			// The runtime registered its Shutdown on quitting.
			Application.Quit();
			return status;
		}

		/// <summary>
		/// Runs frames, about 60 a second, until the script is removed; each line of standard
		/// input goes to the script, and the end of input stops it.
		/// </summary>
		static int RunScript(IScriptingRuntime runtime, string path) {
			var done = false;
			var stopped = false;
			var handle = runtime.StartScript(Path.GetFullPath(path), _ => done = true);
			var lines = new BlockingCollection<string>();
			new Thread(() => {
				string line;
				while ((line = Console.ReadLine()) != null) {
					lines.Add(line);
				}
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();

			while (!done) {
				while (lines.TryTake(out var line)) {
					runtime.WriteInput(line + "\n");
				}
				if (lines.IsCompleted && !stopped) {
					stopped = true;
					runtime.StopScript(handle.Value);
				}
				Routine.RunFrame();
				Thread.Sleep(16);
			}
			return 0;
		}

		/// <summary>
		/// The debug console: calls the static method whose [Command] has this name and prints
		/// what it returns.
		/// </summary>
		static int RunCommand(string name) {
			var command = typeof(PythonRuntime).Assembly.GetTypes()
				.SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static))
				.FirstOrDefault(method => method.GetCustomAttribute<CommandAttribute>()?.name == name);
			if (command == null) {
				Console.Error.WriteLine($"Unknown command: {name}");
				return 2;
			}
			var result = command.Invoke(null, null);
			if (command.ReturnType != typeof(void)) {
				Console.WriteLine(result);
			}
			return 0;
		}
	}
}
