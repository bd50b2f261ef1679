namespace dralavex {
	/// <summary>
	/// An error reported to the host: a short message, then the full text (traceback, file name).
	/// </summary>
	public readonly struct ErrorInfo {
		public readonly string message;
		public readonly string fullText;

		public ErrorInfo(string message, string fullText) {
			this.message = message;
			this.fullText = fullText;
		}
	}

	/// <summary>
	/// What a stop request does to a script whose job is still running.
	/// </summary>
	public enum ScriptQuitResponse {
		CloseImmediately,
		WaitForQuit
	}

	/// <summary>
	/// A language's script configuration, as the host holds it.
	/// </summary>
	public interface IScriptingConfig {
	}
}
