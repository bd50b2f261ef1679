using System;
using System.Collections;
using dralavex;

namespace FilamentConsoleMenu.Workspaces.Monitor.MonitorViewController {
	/// <summary>
	/// What the monitor calls on a scripting language's runtime.
	/// </summary>
	public interface IScriptingRuntime {
		bool IsInitialized { get; }
		ScriptingLangInfo langInfo { get; }
		IScriptingConfig config { get; }

		void Initialize(Action<string> logDelegate, Action<ErrorInfo> errorDelegate);
		void Shutdown();

		ScriptHandle? StartScript(string filePath, Action<ScriptHandle> OnComplete);
		void StopScript(ScriptHandle handle);
		bool TryGetHandleFromThread(ulong threadId, out ScriptHandle handle);
		void ForceQuitAllScripts();

		ulong? RegisterRoutine(ScriptHandle handle, IEnumerator routine);
		bool UnregisterRoutine(ScriptHandle handle, ulong taskId);

		void SetScriptSignal(ScriptHandle handle, float signal);
		void SetQuitResponse(ScriptHandle handle, ScriptQuitResponse response);
		bool IsQuitting(ScriptHandle handle);

		void WriteInput(string input);
	}

	/// <summary>
	/// The handle the host holds for a running script.
	/// </summary>
	public readonly struct ScriptHandle {
		public readonly int id;

		public ScriptHandle(int id) {
			this.id = id;
		}

		public static explicit operator ScriptHandle(PythonScriptSystem.Handle handle) => new ScriptHandle(handle.id);
		public static explicit operator PythonScriptSystem.Handle(ScriptHandle handle) => handle.id;
	}

	/// <summary>
	/// The file extension, script template and documentation of a scripting language.
	/// </summary>
	public struct ScriptingLangInfo {
		public string fileExt;
		public string templateFileLocation;
		public string documentationLocation;
	}
}
