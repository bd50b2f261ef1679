/*
 * Drives one shared Python runtime through the monitor's IScriptingRuntime calls and pumps frames
 * by hand with Routine.RunFrame. Tests run one at a time because they all change the static
 * Application folders. Each test calls Started and then runs numbered script files, whose
 * completion callbacks fill Completed. The failed-start case needs an uninitialized runtime, and
 * QuitShutsPythonDown needs a live one, so declaration order matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeauCast;
using BeauRoutine;
using dralavex.Example;
using FilamentConsoleMenu.Workspaces.Monitor.MonitorViewController;
using Python.Runtime;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dralavex.Tests {
	/// <summary>
	/// Runs a class's tests in the order they are written.
	/// </summary>
	public class DeclarationOrder : ITestCaseOrderer {
		/// <summary>
		/// Metadata tokens of methods follow their order in the source, so sorting by them yields
		/// declaration order.
		/// </summary>
		public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase =>
			testCases.OrderBy(test => ((IReflectionMethodInfo) test.TestMethod.Method).MethodInfo.MetadataToken);
	}

	/// <summary>
	/// One Python engine a process: the cases before Initialize come first, Quit comes last, and
	/// the tests between share the runtime that Started() initializes once.
	/// </summary>
	[TestCaseOrderer("dralavex.Tests.DeclarationOrder", "tests")]
	public class RuntimeTests {
		/// <summary>
		/// Static so that every test's instance shares the single runtime, since the engine starts
		/// once in the process.
		/// </summary>
		static readonly IScriptingRuntime Runtime = new PythonRuntime.I();
		static readonly string Root = Directory.CreateTempSubdirectory("dralavex-").FullName;
		static readonly List<string> Log = new List<string>();
		static readonly List<ErrorInfo> Errors = new List<ErrorInfo>();
		/// <summary>
		/// Filled by each script's completion callback, so a test can wait for a given handle to
		/// finish.
		/// </summary>
		static readonly HashSet<ScriptHandle> Completed = new HashSet<ScriptHandle>();
		static bool s_Initialized, s_Broadcast;
		static int s_ScriptCount;

		static void UseFolders(string name) {
			Application.streamingAssetsPath = Path.Combine(Root, name, "streaming");
			Application.persistentDataPath = Path.Combine(Root, name, "persistent");
			Directory.CreateDirectory(Application.streamingAssetsPath);
		}

		static void WriteSettings(string pythonDll) {
			HostPython.WriteSettings(pythonDll, Directory.CreateDirectory(Path.Combine(Root, "interpreter")).FullName);
			PythonPaths.LoadPythonLocation();
		}

		/// <summary>
		/// Only the first call sets up the runtime folders, writes the setting for the system
		/// libpython, adds game_module.py and initializes. Every call then clears Log and Errors,
		/// so counts such as Log.Count == 2 refer to the current test only.
		/// </summary>
		static void Started() {
			if (!s_Initialized) {
				s_Initialized = true;
				UseFolders("runtime");
				WriteSettings(HostPython.FindLibPython());
				Directory.CreateDirectory(PythonPaths.LibPath);
				// A module placed in the game library folder, which a script imports to show that
				// the folder is on Python's path.
				File.WriteAllText(Path.Combine(PythonPaths.LibPath, "game_module.py"), "VALUE = 42\n");
				// Registered before Initialize so that the OnInitialize broadcast is caught.
				Messenger.Root.Register(PythonRuntime.Message.OnInitialize, () => s_Broadcast = true);
				Runtime.Initialize(Log.Add, Errors.Add);
			}
			Log.Clear();
			Errors.Clear();
		}

		static ScriptHandle Run(string code) {
			var file = Path.Combine(Root, $"script{++s_ScriptCount}.py");
			File.WriteAllText(file, code);
			// StartScript returns a nullable handle; .Value assumes the runtime accepted the file.
			return Runtime.StartScript(file, handle => Completed.Add(handle)).Value;
		}

		/// <summary>
		/// Frames are pumped every 5 ms for at most 20 seconds, and the condition is asserted once
		/// more, so a timeout fails the test.
		/// </summary>
		static void FramesUntil(Func<bool> condition) {
			var clock = Stopwatch.StartNew();
			while (!condition() && clock.Elapsed.TotalSeconds < 20) {
				Routine.RunFrame();
				Thread.Sleep(5);
			}
			Assert.True(condition());
		}

		/// <summary>
		/// Prints ready, then blocks by polling stdin until a line arrives, which keeps the script
		/// alive until WriteInput.
		/// </summary>
		const string WaitForInput = "import sys, time\nprint('ready')\nwhile not sys.stdin.readline():\n    time.sleep(0.01)\n";
		const string Loop = "import time\nprint('ready')\nwhile True:\n    time.sleep(0.01)\n";

		[Fact]
		public void BeforeInitializeNothingRunsAndNothingThrows() {
			// A libpython path that doesn't exist leaves the runtime uninitialized, and input and
			// the wheel check must not throw.
			UseFolders("no-python");
			WriteSettings(Path.Combine(Root, "missing", "libpython3.so"));

			Runtime.Initialize(Log.Add, Errors.Add);

			Assert.False(Runtime.IsInitialized);
			Runtime.WriteInput("ignored\n");
			Assert.False(WheelInstaller.CheckWheelInstallation());
		}

		[Fact]
		public void InitializeStartsPythonWithTheGameLibrary() {
			Started();
			Assert.True(Runtime.IsInitialized);
			Assert.True(s_Broadcast);

			Run("import game_module\nprint(game_module.VALUE)\n");
			FramesUntil(() => Log.Contains("42"));
		}

		[Fact]
		public void ScriptOutputAndErrorsReachTheDelegates() {
			Started();
			var handle = Run("import sys\nprint('one')\nprint('two', file=sys.stderr)\nprint('three')\nraise ValueError('broken')\n");

			FramesUntil(() => Errors.Any(e => e.message.Contains("broken")));
			// Standard error goes to the error delegate, not the log, so Log keeps only the two
			// print lines.
			Assert.Equal(new[] { "one", "three" }, Log);
			Assert.Equal("two", Errors[0].fullText);

			Runtime.StopScript(handle);
			FramesUntil(() => Completed.Contains(handle));
		}

		[Fact]
		public void ErrorsNameTheFileOrCarryTheTraceback() {
			Started();
			Run("def f(:\n");
			Run("def fail():\n    raise KeyError('lost')\nfail()\n");

			FramesUntil(() => Errors.Count == 2);
			// The second Run raised s_ScriptCount, so s_ScriptCount - 1 names the file with the
			// syntax error.
			Assert.Contains(Errors, e => e.fullText.Contains($"in File: script{s_ScriptCount - 1}.py"));
			Assert.Contains(Errors, e => e.fullText.Contains("in fail") && e.message.Contains("lost"));

			var missing = Runtime.StartScript(Path.Combine(Root, "missing.py"), handle => Completed.Add(handle)).Value;
			FramesUntil(() => Completed.Contains(missing) && Errors.Count == 3);
			Assert.Contains("missing.py", Errors[2].fullText);
		}

		[Fact]
		public void StopScriptInterruptsOrWaitsForTheJob() {
			Started();
			var looping = Run(Loop);
			FramesUntil(() => Log.Contains("ready"));
			Runtime.StopScript(looping);
			FramesUntil(() => Completed.Contains(looping));

			var waiting = Run(WaitForInput);
			// Log was cleared by Started; the looping script printed "ready" (count 1) and the
			// waiting script's "ready" makes 2.
			FramesUntil(() => Log.Count == 2);
			Runtime.SetQuitResponse(waiting, ScriptQuitResponse.WaitForQuit);
			Runtime.StopScript(waiting);
			Assert.True(Runtime.IsQuitting(waiting));
			// Twenty frames pass without completion, because WaitForQuit leaves the job running
			// until the script reads its line.
			for (int i = 0; i < 20; i++) {
				Routine.RunFrame();
			}
			Assert.DoesNotContain(waiting, Completed);

			Runtime.WriteInput("go\n");
			FramesUntil(() => Completed.Contains(waiting));
			Assert.Empty(Errors);
		}

		[Fact]
		public void StageTimeoutInterruptsAndReports() {
			Started();
			// A 0.05 s update cycle and a 1 s timeout for stage 0, with errorOnInterrupt set so
			// the interrupt is reported as an error.
			var config = JsonUtility.FromJson<PythonScriptConfigurables>(
				"{\"m_Config\":{\"updateCycleTime\":0.05,\"errorOnInterrupt\":true},\"m_Stages\":[{\"id\":0,\"timeoutDuration\":1}]}");
			config.Init();
			// The shared system and sys.stdin are saved so that finally can restore them for the
			// tests that follow.
			var shared = PythonRuntime.scriptSystem;
			PyObject stdin;
			using (Py.GIL()) {
				stdin = Py.Import("sys").GetAttr("stdin");
			}
			PythonRuntime.scriptSystem = new PythonScriptSystem(config);
			try {
				var handle = Run(Loop);
				FramesUntil(() => Completed.Contains(handle));
				Assert.Equal("interrupt error", Assert.Single(Errors).message);

				// Past the stage's timeout in game time, a slow read still gets the whole timeout.
				var slow = (ScriptHandle) PythonRuntime.scriptSystem.StartScript(
					new Task<string>(() => { Thread.Sleep(300); return "print('loaded')\n"; }), "slow.py", h => Completed.Add((ScriptHandle) h));
				// The task sleeps 300 ms before handing over the source.
				FramesUntil(() => Log.Contains("loaded") || Completed.Contains(slow));
				Assert.DoesNotContain(slow, Completed);
			}
			finally {
				// The temporary system stops updating before the shared one goes back in place.
				PythonRuntime.scriptSystem.StopUpdating();
				PythonRuntime.scriptSystem = shared;
				using (Py.GIL()) {
					Py.Import("sys").SetAttr("stdin", stdin);
				}
			}
		}

		[Fact]
		public void ScriptsReadWrittenInput() {
			Started();
			var handle = Run("import sys, time\nwhile True:\n    line = sys.stdin.readline()\n    if line:\n        print('got ' + line.strip())\n    time.sleep(0.01)\n");

			Runtime.WriteInput("first\n");
			Runtime.WriteInput("second\n");
			FramesUntil(() => Log.Count == 2);
			Assert.Equal(new[] { "got first", "got second" }, Log);

			Runtime.StopScript(handle);
			FramesUntil(() => Completed.Contains(handle));
		}

		[Fact]
		public void PythonThreadIdFindsItsScript() {
			Started();
			var handle = Run("import threading\nprint(threading.get_ident())\n" + WaitForInput);
			FramesUntil(() => Log.Contains("ready"));
			// The script prints its thread id first, so Log[0] holds it.
			var threadId = ulong.Parse(Log[0]);

			Assert.True(Runtime.TryGetHandleFromThread(threadId, out var found));
			Assert.Equal(handle, found);
			Assert.False(Runtime.TryGetHandleFromThread(threadId + 1, out _));

			Runtime.StopScript(handle);
			FramesUntil(() => Completed.Contains(handle));
		}

		/// <summary>
		/// Adds 1, 2 and so on, one value per frame, up to count, then ends on the following frame.
		/// </summary>
		static IEnumerator Count(List<int> frames, int count) {
			for (int i = 1; i <= count; i++) {
				frames.Add(i);
				yield return null;
			}
		}

		[Fact]
		public void RoutinesAdvanceOncePerFrameUntilEndedOrUnregistered() {
			Started();
			var handle = Run("pass\n");
			var finite = new List<int>();
			var endless = new List<int>();

			var finiteId = Runtime.RegisterRoutine(handle, Count(finite, 3));
			var endlessId = Runtime.RegisterRoutine(handle, Count(endless, int.MaxValue));
			Routine.RunFrame();
			Assert.Equal(new[] { 1 }, finite);
			// With count 3 the routine adds 1, 2 and 3 over three frames and ends on the fourth;
			// after that, UnregisterRoutine finds nothing and returns false.
			FramesUntil(() => finite.Count == 3 && !Runtime.UnregisterRoutine(handle, finiteId.Value));

			Assert.True(Runtime.UnregisterRoutine(handle, endlessId.Value));
			var counted = endless.Count;
			Routine.RunFrame();
			// Once unregistered, a routine is no longer advanced by frames.
			Assert.Equal(counted, endless.Count);

			var unknown = new ScriptHandle(handle.id + 1);
			// No running script holds this handle, so registering is refused with null and
			// unregistering returns false.
			Assert.Null(Runtime.RegisterRoutine(unknown, Count(finite, 1)));
			Assert.False(Runtime.UnregisterRoutine(unknown, endlessId.Value));

			Runtime.StopScript(handle);
			FramesUntil(() => Completed.Contains(handle));
		}

		[Fact]
		public void ForceQuitRemovesEveryScript() {
			Started();
			var first = Run(Loop);
			var second = Run(Loop);
			FramesUntil(() => Log.Count == 2);

			Runtime.ForceQuitAllScripts();

			// Force quit completes the scripts at once, before any frame runs, and leaves them not
			// quitting.
			Assert.Contains(first, Completed);
			Assert.Contains(second, Completed);
			Assert.False(Runtime.IsQuitting(first));
		}

		[Fact]
		public void ConfigAndLanguageInfoComeFromTheResources() {
			Started();
			var config = Assert.IsType<PythonScriptConfigurables>(Runtime.config);

			Assert.Equal("py", Runtime.langInfo.fileExt);
			Assert.Equal(PythonPaths.TemplatePath, Runtime.langInfo.templateFileLocation);
			Assert.Equal(0.16f, config.config.updateCycleTime);
			Assert.Equal(0, config.stageTable[PythonScriptSystem.StageId.Loading].timeoutDuration);
			Assert.Equal("update", config.callbackTable[PythonScriptSystem.CallbackId.Update].functionName);
			Assert.Equal(PythonScriptSystem.CallbackId.Quit, config.callbackFromStage[PythonScriptSystem.StageId.Quitting]);
		}

		[Fact]
		public void WheelCheckReadsTheInterpreterFolder() {
			Started();
			var sitePackages = PythonPaths.k_InterperterLocation + @"\Lib\site-packages";
			File.WriteAllText(Path.Combine(Directory.CreateDirectory(sitePackages).FullName, "Python.Runtime.dll"), "");
			Directory.CreateDirectory(Path.Combine(sitePackages, "setuptools"));
			// The check sees Python.Runtime.dll, setuptools and the pycparser dist-info; removing
			// the last makes it fail.
			var pycparser = Directory.CreateDirectory(Path.Combine(sitePackages, "pycparser-2.20.dist-info"));

			Assert.True(WheelInstaller.CheckWheelInstallation());
			pycparser.Delete();
			Assert.False(WheelInstaller.CheckWheelInstallation());
		}

		[Fact]
		public void WheelsAreInstalledThroughCmdOneAtATime() {
			Started();
			var path = Environment.GetEnvironmentVariable("PATH");
			var output = Console.Out;
			var log = new StringWriter();
			// The test output folder goes first on PATH and Console.Out is captured; both are
			// restored in finally for later tests.
			Environment.SetEnvironmentVariable("PATH", AppContext.BaseDirectory + ":" + path);
			Console.SetOut(log);
			try {
				WheelInstaller.InstallAllWheels();
			}
			finally {
				Console.SetOut(output);
				Environment.SetEnvironmentVariable("PATH", path);
			}
			var statuses = log.ToString().Split('\n').Where(line => line.Contains("] Status: ")).ToArray();
			// One status line for each wheel, three in all, installed in turn, setuptools first.
			Assert.Equal(3, statuses.Length);
			Assert.StartsWith("[PythonWheelInstaller: setuptools]", statuses[0]);
		}

		[Fact]
		public void QuitShutsPythonDown() {
			Started();
			var handle = Run("print('ready')\n");
			FramesUntil(() => Log.Contains("ready"));

			// Quit raises the quitting event that the runtime registered its Shutdown on. The
			// running script completes and the runtime reports itself uninitialized.
			Application.Quit();

			Assert.Contains(handle, Completed);
			Assert.False(Runtime.IsInitialized);
		}
	}
}
