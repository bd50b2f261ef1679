using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Security.Policy;
using Python.Runtime;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BeauCast;
using BeauRoutine;
using BeauUtil;
using FilamentConsoleMenu.Workspaces.Monitor.MonitorViewController;

namespace dralavex {
    public static class PythonRuntime {
        /// <summary>
        /// Saved from BeginAllowThreads and handed back to EndAllowThreads in Shutdown.
        /// </summary>
        private static IntPtr threadState;

		internal static Action<string> LogDelegate;
        internal static Action<ErrorInfo> ErrorDelegate;

        public static PythonScriptSystem scriptSystem;

        public static bool IsInitialized => PythonEngine.IsInitialized;
        public static ScriptingLangInfo langInfo => new ScriptingLangInfo() {
            fileExt = "py",
			templateFileLocation = PythonPaths.TemplatePath,
			documentationLocation = PythonPaths.DocPath,
		};

        public static void Initialize(Action<string> logDelegate, Action<ErrorInfo> errorDelegate) {
            // A missing DLL triggers extraction; if extraction fails or finds an existing folder,
            // initialization stops and IsInitialized stays false.
            if (!File.Exists(PythonPaths.k_DllLocation)) {
	            var success = PythonExtractor.ExtractPython();
	            if (!success) {
		            return;
	            }
            }
            
			// Set the required values for the interpreter before initializing
            Runtime.PythonDLL = PythonPaths.k_DllLocation;

            // Initialize
            PythonEngine.Initialize(setSysArgv: true, initSigs: false);
            // Start up!
	        threadState = PythonEngine.BeginAllowThreads();

			// The main thread gave up the GIL at BeginAllowThreads, so sys.path is changed below
			// only inside Py.GIL().
			PythonEngine.PythonPath = PythonPaths.k_PythonPath;
            
			LogDelegate = logDelegate;
			ErrorDelegate = errorDelegate;

			using (Py.GIL()) {
				dynamic sys = Py.Import("sys");
				sys.path.append(PythonPaths.LibPath.ToPython());
			}

            // Reads the config held by the PythonReferences singleton, whose Awake builds the
            // config's lookup tables.
            scriptSystem = new PythonScriptSystem(PythonReferences.I.scriptData);
            scriptSystem.BeginUpdating();

            // Hooked only when initialization gets this far, so an early return above leaves
            // Shutdown unregistered.
            Application.quitting += Shutdown;

			Messenger.Root.Broadcast(Message.OnInitialize);
		}

		/// <summary>
		/// Script updates stop and running scripts quit before the thread state is restored and the
		/// engine shuts down; scriptSystem is used without a null check, so Initialize must have
		/// completed.
		/// </summary>
		public static void Shutdown() {
			Debug.Log($"[PythonRuntime] Shutdown()");
			scriptSystem.StopUpdating();
			scriptSystem.QuitAllScriptsImmediately();
			PythonEngine.EndAllowThreads(threadState);
			PythonEngine.Shutdown();
		}

		#region Handle Requests

		public static void StopScript(PythonScriptSystem.Handle handle) {
			scriptSystem?.StopScript(handle);
		}

		/// <summary>
		/// With no script system, handle is default and the result false; otherwise both come from
		/// the script system lookup.
		/// </summary>
		public static bool GetScriptFromThread(ulong thread, out ScriptHandle handle) {
			if (scriptSystem == null) {
				handle = default;
				return false;
			}

			var result = scriptSystem.TryGetHandleFromThread(thread, out var scriptHandle);
			handle = (ScriptHandle) scriptHandle;
			return result;
		}
		
		public static void ForceQuitAllScripts() {
			scriptSystem?.QuitAllScriptsImmediately();
		}
		
		public static PythonScriptSystem.Handle? StartScript(string inFilePath, Action<ScriptHandle> onComplete) {
			if (scriptSystem == null) {
				return null;
			}

			// The task is only constructed here, not started, so the file is not read on this
			// line.
			var readFileTask = new Task<string>(() => File.ReadAllText(inFilePath));

			return scriptSystem.StartScript(readFileTask, inFilePath, s => {
				onComplete((ScriptHandle)s);
				return;
			});
		}

		public static ulong? RegisterRoutine(ScriptHandle handle, IEnumerator routine) {
			return scriptSystem?.RegisterRoutine((PythonScriptSystem.Handle) handle, routine);
		}

		public static bool UnregisterRoutine(ScriptHandle handle, ulong taskId) {
			return scriptSystem?.UnregisterRoutine((PythonScriptSystem.Handle) handle, taskId) ?? false;
		}

		public static void SetSignal(ScriptHandle handle, float signal) {
			scriptSystem?.SetSignal((PythonScriptSystem.Handle)handle, signal);
		}
		
		public static void SetQuitResponse(ScriptHandle handle, ScriptQuitResponse response) {
			scriptSystem?.SetQuitResponse((PythonScriptSystem.Handle)handle, response);
		}

		public static bool IsQuitting(ScriptHandle handle) {
			return scriptSystem?.IsScriptQuitting((PythonScriptSystem.Handle)handle) ?? false;
		}
		#endregion


		/// <summary>
		/// Declared once as a static field and broadcast on the root messenger at the end of
		/// Initialize.
		/// </summary>
		public static class Message {
			public static MsgType OnInitialize = MsgType<object>.Declare("PythonRuntime.OnInitialize");
		}
		
		/// <summary>
		/// Holds no state; every member forwards to the static PythonRuntime.
		/// </summary>
		public struct I : IScriptingRuntime {
			public bool IsInitialized => PythonRuntime.IsInitialized;

			public ScriptingLangInfo langInfo => PythonRuntime.langInfo;

			public IScriptingConfig config => PythonReferences.I.scriptData;

			public void Initialize(Action<string> logDelegate, Action<ErrorInfo> errorDelegate) {
				PythonRuntime.Initialize(logDelegate, errorDelegate);
			}

			public void Shutdown() {
				PythonRuntime.Shutdown();
			}

			public ScriptHandle? StartScript(string filePath, Action<ScriptHandle> OnComplete) {
				// A null handle from PythonRuntime.StartScript, as when no script system exists,
				// is returned as null.
				if (PythonRuntime.StartScript(filePath, OnComplete).TryGet(out var result)) {
					return (ScriptHandle)result;
				}

				return null;
			}

			public void StopScript(ScriptHandle handle) {
				PythonRuntime.StopScript((PythonScriptSystem.Handle)handle);
			}

			public bool TryGetHandleFromThread(ulong threadId, out ScriptHandle handle) {
				return PythonRuntime.GetScriptFromThread(threadId, out handle);
			}

			public void ForceQuitAllScripts() {
				PythonRuntime.ForceQuitAllScripts();
			}

			public ulong? RegisterRoutine(ScriptHandle handle, IEnumerator routine) {
				return PythonRuntime.RegisterRoutine(handle, routine);
			}

			public bool UnregisterRoutine(ScriptHandle handle, ulong taskId) {
				return PythonRuntime.UnregisterRoutine(handle, taskId);
			}

			public void SetScriptSignal(ScriptHandle handle, float signal) {
				PythonRuntime.SetSignal(handle, signal);
			}
			
			public void SetQuitResponse(ScriptHandle handle, ScriptQuitResponse response) {
				PythonRuntime.SetQuitResponse(handle, response);
			}

			public bool IsQuitting(ScriptHandle handle) {
				return PythonRuntime.IsQuitting(handle);
			}

			/// <summary>
			/// Calls the script system directly and does nothing before it exists.
			/// </summary>
			public void WriteInput(string input) {
				scriptSystem?.WriteInput(input);
			}
		}
    }
}
