/*
 * Runs Python scripts through Python.NET inside Unity's frame loop, giving each script its own
 * module scope and a queue of jobs. StartScript queues a load job. On each cycle the UpdateSystem
 * coroutine either times out a script's running job, interrupting its Python thread and queuing
 * removal, or dequeues that script's next job. Loading reads the source on a task, then queues an
 * import that compiles and executes the code on a background task holding the GIL; removal drops
 * the script and calls its exit callback. Two more coroutines step main-thread routines that
 * scripts register and forward buffered stdout, stderr and queued errors to PythonRuntime's
 * delegates each frame.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using BeauRoutine;
using BeauUtil;
using Combinators;
using Python.Runtime;
using UnityEngine;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Object = System.Object;

namespace dralavex {
	
	public class PythonScriptSystem {

		#region State
		
		// py objects
		PyObject m_StdIn;
		/// <summary>
		/// Shared by every script: the constructor and StartScript both install this stream as
		/// sys.stdout, so all script output lands in one buffer.
		/// </summary>
		BufferedTextIOStream m_StdOut = new BufferedTextIOStream(PythonRuntime.LogDelegate);
		BufferedTextIOStream m_StdError = new BufferedTextIOStream(
			msg => PythonRuntime.ErrorDelegate(new ErrorInfo("python error", msg)));
		/// <summary>
		/// Written from background task threads and from the load continuation, and drained on the
		/// main thread by ForwardIO, so it has to be a concurrent queue.
		/// </summary>
		ConcurrentQueue<ErrorInfo> m_FullErrorBuffer = new ConcurrentQueue<ErrorInfo>();
		
		// update state
		PythonScriptConfigurables m_ScriptConfigObject;
		
		// execution
		Routine m_JobUpdateRoutine;
		Routine m_GeneralPerFrameRoutine;
		Routine m_ForwardIORoutine;
		
		#endregion
		
		#region IoC Registration

		/// <summary>
		/// An entry exists only while UseScript's task is running work: it is added after the GIL
		/// is taken and removed once the work returns or its Python error is caught.
		/// </summary>
		public bool TryGetHandleFromThread(ulong threadId, out Handle handle)
		{
			return m_ThreadToScript.TryGetValue(threadId, out handle);
		}
		
		#endregion
		
		#region Construction 
		
		[Serializable]
		public struct Config
		{
			public float updateCycleTime;
			public bool errorOnInterrupt;

			/// <summary>
			/// The job cycle is 0.16 seconds, and interrupts are not reported as errors.
			/// </summary>
			public static Config Default = new Config()
			{
				updateCycleTime = 0.16f,
				errorOnInterrupt = false,
			};
		}

		public struct Handle
		{
			// the handle's id
			public int id;
			
			// random seed for new ids
			private static System.Random seed = new System.Random();
	
			// create a new handle, with randomized id
			public static Handle Next() {
				// The id is drawn from one System.Random shared by all handles.
				return new Handle { id = seed.Next() };
			}
			
			// implicit conversion from int to handle
			public static implicit operator Handle(int id) {
				return new Handle { id = id };
			}
			
			// implicit conversion from handle to int 
			public static implicit operator int(Handle handle) {
				return handle.id;
			}

		}

		// for some reason these exist outside the runtime
		// data structures that do not depend on the runtime directly, soo long as you don't check their contents
		// we can get away with routing these via the main thread
		private static class JobFactory {
			public static LoadJob LoadJob(Task<string> codeSource, string filePath) {
				return new LoadJob(codeSource, filePath);
			}

			public static ImportJob ImportJob(string code, string filePath) {
				return new ImportJob(code, filePath);
			}

			public static RemoveJob RemoveJob() {
				return new RemoveJob();
			}
		}

		private interface IJob {
			void DoJob(PythonScriptSystem system, Handle handle, Script script);
		}

		private struct LoadJob : IJob {
			private Task<string> codeSource;
			private string filePath;

			public LoadJob(Task<string> codeSource, string filePath) {
				this.codeSource = codeSource;
				this.filePath = filePath;
			}

			/// <summary>
			/// The continuation is attached before codeSource starts, and it queues either an
			/// ImportJob with the read text or a RemoveJob after logging the read error. codeSource
			/// must be an unstarted task, since Task.Start throws InvalidOperationException on one
			/// already started.
			/// </summary>
			public void DoJob(PythonScriptSystem system, Handle handle, Script script) {
				var task = codeSource.ContinueWith(
					(t,path) => {
						if (t.IsFaulted) {
							// A source that cannot be read is reported and the script removed.
							var e = t.Exception.GetBaseException();
							system.m_FullErrorBuffer.Enqueue(new ErrorInfo(e.Message, $"{e.Message}\nin File: {path}\n"));
							script.workList.Enqueue(PythonScriptSystem.JobFactory.RemoveJob());
						} else {
							script.workList.Enqueue(PythonScriptSystem.JobFactory.ImportJob(t.Result, (string) path));
						}
					}, 
						filePath);
				// The continuation, not codeSource, becomes the current job, so UpdateSystem
				// treats the script as busy until the follow-up job has been queued, and the
				// Loading timeout covers the read.
				script.state.jobInfo.task = task;
				script.state.jobInfo.startTime = Time.time;
				codeSource.Start();
			}
		}

		private struct ImportJob : IJob {
			private string code;
			private string filePath;

			public ImportJob(string code, string filePath) {
				this.code = code;
				this.filePath = filePath;
			}

			/// <summary>
			/// Compiles and runs under the Loading stage. Path.GetFileName turns "scripts/a.py"
			/// into "a.py", the name that compile errors report. A compile error leaves bytecode
			/// null so nothing executes, while errors raised during Execute are handled by
			/// UseScript.
			/// </summary>
			public void DoJob(PythonScriptSystem system, Handle handle, Script script) {
				var fileName = Path.GetFileName(filePath);
				system.UseScript(script, handle, StageId.Loading, (s, state) =>
				{
					PyObject bytecode = null;
					try
					{
						bytecode = PythonEngine.Compile(state.code, state.fileName, RunFlagType.File);
					}
					catch (PythonException e)
					{
						// catch parse errors fully during compile.
						system.m_FullErrorBuffer.Enqueue(
							new ErrorInfo(e.Message, ($"{e.Message}\nin File: {state.fileName}\n")));
					}

					if (bytecode != null) {
						s.scope.Execute(bytecode);
					}
				}, (code, fileName));
			}
			
		}

		private struct RemoveJob : IJob {
			/// <summary>
			/// A second RemoveJob for the same handle only logs a warning. This happens, for
			/// example, when StopScript queues removal after a timeout has already removed the
			/// script.
			/// </summary>
			public void DoJob(PythonScriptSystem system, Handle handle, Script script) {
				if (system.m_Scripts.Remove(handle)) {
					script.state.stage = StageId.Removed;
					system.m_StdOut.Flush();
					system.m_StdError.Flush();
					script.OnExitContinuation(handle);
				} else {
					Debug.LogWarning($"[PythonScriptSystem] Attempted to remove script {handle.id}, but it was not present.");
				}
			}
		}

		private struct ScriptState {
			public StageId stage;
			public JobInfo jobInfo;

			public static ScriptState Create() {
				return new ScriptState {
					stage = StageId.Loading,
					jobInfo = new JobInfo()
				};
			}

			public bool TryGetJobInfo(out JobInfo outJobInfo) {
				// True only while a job task exists and has not completed; UpdateSystem and
				// StopScript use this as the test for whether the script is busy.
				if (jobInfo.task == null || jobInfo.task.IsCompleted) {
					outJobInfo = new JobInfo();
					return false;
				} else {
					outJobInfo = jobInfo;
					return true;
				}
			}
		}

		private struct ScriptContext {
			public PyModule scope;  
			public BufferedTextIOStream stdOut;
			public BufferedTextIOStream stdError;
			public PyObject stdIn;
			public ConcurrentQueue<ErrorInfo> fullErrorBuffer;

			public static ScriptContext Create() {
				using var _ = Py.GIL();
				return new ScriptContext {
					scope = Py.CreateScope(),
					stdOut = new BufferedTextIOStream(PythonRuntime.LogDelegate),
					stdError = new BufferedTextIOStream(
						msg => PythonRuntime.ErrorDelegate(new ErrorInfo("python error", msg))),
					fullErrorBuffer = new ConcurrentQueue<ErrorInfo>()
				};
			}
		}

		private class Script {
			public ScriptState state;
			public PyModule scope; 
			/// <summary>
			/// Concurrent because LoadJob's continuation enqueues from a thread-pool thread while
			/// UpdateSystem dequeues on the main thread.
			/// </summary>
			public ConcurrentQueue<IJob> workList;
			public Action<Handle> OnExitContinuation;
			/// <summary>
			/// Static, so routine ids are unique across all scripts.
			/// </summary>
			public static ulong taskId;

			/// <summary>
			/// Stepped on the main thread by PerFrameUpdates. A ConcurrentDictionary lets finished
			/// entries be removed while it is being enumerated.
			/// </summary>
			public ConcurrentDictionary<ulong, IEnumerator> mainThreadTasks;
			
			public float signalValue;
			
			public ScriptQuitResponse quitResponse;

			/// <summary>
			/// Setting __name__ to "__main__" makes the script's `if __name__ == "__main__":`
			/// blocks run. The scope is created under the GIL.
			/// </summary>
			public Script(Action<Handle> onExitContinuation) {
				this.OnExitContinuation = onExitContinuation;
				using (Py.GIL()) {
					scope = Py.CreateScope();
					scope.Set("__name__", "__main__");
				}
				state = ScriptState.Create();
				workList = new ConcurrentQueue<IJob>();
				mainThreadTasks = new ConcurrentDictionary<ulong, IEnumerator>();
				signalValue = 0;
				quitResponse = ScriptQuitResponse.CloseImmediately;
			}
		}
		
		#endregion
		
		private Dictionary<Handle, Script> m_Scripts = new Dictionary<Handle, Script>();

		private Dictionary<ulong, Handle> m_ThreadToScript = new Dictionary<ulong, Handle>();
		
		// initialize the runtime
		public PythonScriptSystem(PythonScriptConfigurables scriptData) {
			// Replaces sys.stdout and sys.stderr with the buffered streams. It also replaces
			// sys.stdin with a line-buffered TextIOWrapper over an empty in-memory BytesIO, which
			// WriteInput appends to.
			m_ScriptConfigObject = scriptData;
			
			// set-up python IO
			using (Py.GIL()) {
				var scope = Py.CreateScope();
				dynamic sys = scope.Import("sys");
				dynamic io = scope.Import("io");

				// overwrite stdout/stderr with our own io streams
				sys.stdout = m_StdOut.stream;
				sys.stderr = m_StdError.stream;

				// replace stdin with a wrapped BytesIO object
				dynamic stdin = io.BytesIO();
				sys.stdin = io.TextIOWrapper(stdin, line_buffering: true);
				m_StdIn = sys.stdin;
				
				stdin.seek(0, 0);
				
				// release the GIL (by disposal)
			}
		}
		/// <summary>
		/// Loading does not start here: the queued LoadJob runs on the next UpdateSystem cycle. The
		/// three coroutines are started only when the job routine is not already running, and the
		/// handle is returned at once.
		/// </summary>
		public Handle StartScript(Task<string> getCode, string filePath, Action<Handle> OnQuit) {
			var handle = Handle.Next();
			Script script = new Script(OnQuit);
			using (Py.GIL()) {
				// configure scope/io
				dynamic sys = script.scope.Import("sys");
				// sys is a single module object, so this points the same process-wide sys at the
				// shared streams again.
				sys.stdout = m_StdOut.stream;
				sys.stderr = m_StdError.stream;
			}
			script.workList.Enqueue(JobFactory.LoadJob(getCode, filePath));
			m_Scripts[handle] = script;
			
			if (!m_JobUpdateRoutine.Exists()) {
				// if not already running, start update routines
				m_JobUpdateRoutine.Replace(UpdateSystem());
				m_GeneralPerFrameRoutine.Replace(PerFrameUpdates());
				m_ForwardIORoutine.Replace(ForwardIO());
			}
			
			return handle;
		}

		/// <summary>
		/// Both quit responses end with a queued RemoveJob. With CloseImmediately, a busy job's
		/// Python thread is interrupted. With WaitForQuit, the stage becomes Quitting, so
		/// IsScriptQuitting reports it while the removal waits for the running job to finish. An
		/// unknown handle is ignored.
		/// </summary>
		public void StopScript(Handle handle) {
			if (m_Scripts.TryGetValue(handle, out var script)) {
				// discard work
				script.workList.Clear();
				
				using (Py.GIL()) {
					switch (script.quitResponse) {
						case ScriptQuitResponse.CloseImmediately: {
							if (script.state.TryGetJobInfo(out var jobInfo)) {
								InterruptScript(jobInfo, script.state.stage);
							}
							// discard work
							script.workList.Clear();
							break;
						}
						case ScriptQuitResponse.WaitForQuit: {
							script.state.stage = StageId.Quitting;
							break;
						}
					}
				}
				
				script.workList.Enqueue(PythonScriptSystem.JobFactory.RemoveJob());
			}
		}

		public void SetQuitResponse(Handle handle, ScriptQuitResponse response) {
			if (m_Scripts.TryGetValue(handle, out var script)) {
				script.quitResponse = response;
			}
		}
		
		public bool IsScriptQuitting(Handle handle) {
			return m_Scripts.TryGetValue(handle, out var script) && script.state.stage == StageId.Quitting;
		}
		
		/// <summary>
		/// Unlike StopScript this does not wait for jobs: it interrupts every thread currently
		/// mapped, reports each script as removed through its callback, then empties m_Scripts.
		/// </summary>
		public void QuitAllScriptsImmediately() {
			
			using (Py.GIL())
			{
				foreach (var runtimeId in m_ThreadToScript.Keys) {
					PythonEngine.Interrupt(runtimeId);
				}
			}
			foreach (var (handle, script) in m_Scripts) {
				script.state.stage = StageId.Removed;
				script.OnExitContinuation(handle);
			}
			m_Scripts.Clear();
		}

		/// <summary>
		/// The id is taken from the counter before the handle is checked; an unknown handle gets
		/// null.
		/// </summary>
		public ulong? RegisterRoutine(Handle handle, IEnumerator routine) {
			var taskId = PythonScriptSystem.Script.taskId++;
			
			if (m_Scripts.TryGetValue(handle, out var script)) {
				script.mainThreadTasks[taskId] = routine;
				return taskId;
			} else {
				Debug.LogError($"[PythonScriptSystem] attempting to register routine to non-existant handle {handle}");
				return null;
			}
		}
		
		public bool UnregisterRoutine(Handle handle, ulong taskId) {
			if (m_Scripts.TryGetValue(handle, out var script)) {
				return script.mainThreadTasks.TryRemove(taskId, out _);
			} else {
				Debug.LogError($"[PythonScriptSystem] attempting to unregister routine to non-existant handle {handle}");
				return false;
			}
		}

		public void SetSignal(Handle handle, float signal) {
			if (m_Scripts.TryGetValue(handle, out var script)) {
				script.signalValue = signal;
			} else {
				Debug.LogError($"[PythonScriptSystem] attempting to set signal to non-existant handle {handle}");
			}
		}
		
		/// <summary>
		/// Appends at the end of the stdin buffer (seek whence 2) and then restores the read
		/// position. If a reader has consumed "ab\n" up to offset 3, writing "cd\n" fills offsets 3
		/// to 6 and the seek back to 3 makes the next readline return "cd\n".
		/// </summary>
		public void WriteInput(string input) {
			using var _ = Py.GIL();
			if (m_StdIn is not null) {
				dynamic data = m_StdIn;
				PyObject initialPosition = data.buffer.tell();
				data.buffer.seek(0, 2);
				data.write(input);
				data.buffer.seek(initialPosition);
			}
		}
		
		/// <summary>
		/// A zero thread id means no Python thread is recorded for the job, so there is nothing to
		/// interrupt. PythonEngine.Interrupt raises KeyboardInterrupt in the target thread, which
		/// UseScript then swallows.
		/// </summary>
		private void InterruptScript(JobInfo job, StageId stageId) {
			if (job.pythonThreadId == 0) {
				return;
			}
			using (Py.GIL())
				PythonEngine.Interrupt(job.pythonThreadId);

			if (m_ScriptConfigObject.config.errorOnInterrupt) {
				// The reported function name is found through the stage's callback mapping; if
				// there is no mapping, a generic message is sent.
				if (m_ScriptConfigObject.callbackFromStage.TryGetValue(stageId, out var callbackId)
				    && m_ScriptConfigObject.callbackTable.TryGetValue(callbackId, out var callback)) {
					PythonRuntime.ErrorDelegate(
						new ErrorInfo("interrupt error", $"Script interrupted due to timeout in {callback.functionName}."));
				} else {
					PythonRuntime.ErrorDelegate(
						new ErrorInfo("interrupt error", $"Script interrupted due to timeout."));
				}
			}
		}
		
		// per-frame
		private IEnumerator ForwardIO() {
			// Each frame, reads up to 32768 from each stream and then drains the whole error
			// queue.
			while (true) {
				// stream stdout
				int maxMessageCount = (32 * 1024);
				
				// foward std out
				m_StdOut.TryRead(maxMessageCount);
				
				// forward std error
				m_StdError.TryRead(maxMessageCount);

				// read any additional error info (full; see attempt to read stdin)
				while (m_FullErrorBuffer.TryDequeue(out var errorInfo)) {
					PythonRuntime.ErrorDelegate(errorInfo);
				}
				
				yield return null;
			}
		}

		/// <summary>
		/// Records the stage and job first, then flushes the shared streams and starts the task.
		/// The calling thread blocks on the semaphore until the task holds the GIL and has recorded
		/// its Python thread id, so a later InterruptScript always has a thread to target. The
		/// semaphore starts unsignaled and is released once.
		/// </summary>
		private void UseScript<T>(Script script, Handle handle, StageId stageId, Action<Script, T> work, T extraContext) {
			using Semaphore semaphore = new Semaphore(0, 1);
			var t = new Task(() => {
				using var _ = Py.GIL();
				var runtimeThread = PythonEngine.GetPythonThreadID();
				script.state.jobInfo.pythonThreadId = runtimeThread;
				m_ThreadToScript[runtimeThread] = handle;
				semaphore.Release();
				try {
					work(script, extraContext);
				}
				catch (PythonException x) {
					// we don't raise exit request or interrupt request errors as they're part of normal behavior
					if (x.Type.Name != "KeyboardInterrupt") {
						m_FullErrorBuffer.Enqueue(new ErrorInfo(x.Message, x.Format()));
					}
				}

				m_ThreadToScript.Remove(script.state.jobInfo.pythonThreadId);
				script.state.jobInfo.pythonThreadId = 0;
				return;
			});
			script.state.stage = stageId;
			script.state.jobInfo = new JobInfo
			{
				task = t,
				startTime = Time.time
			};
			m_StdOut.Flush();
			m_StdError.Flush();
			t.Start();
			semaphore.WaitOne();
		}

		/// <summary>
		/// The callback's stage decides which timeout applies. A function that is missing or not
		/// callable is skipped. inspect.signature counts its parameters: with an argument of 0.5,
		/// `def update(dt)` is called as update(0.5) and `def update()` as update(). A
		/// one-parameter function called without an argument raises TypeError, which UseScript
		/// reports.
		/// </summary>
		private void CallFunction(Script inScript, Handle handle, CallbackId inCallbackId, Algebraic.QuickOption<object> arg = default(Algebraic.QuickOption<object>)) {
			if (m_ScriptConfigObject.callbackTable.TryGetValue(inCallbackId, out var callback)) {
				UseScript(inScript, handle, callback.stage, (script, callbackInfo) =>{
					if (script.scope.TryGet(callback.functionName, out var method) && method?.IsCallable() == true)
					{
						dynamic inspect = script.scope.Import("inspect");
						dynamic sig = inspect.signature(method);
						long parameterCount = ((PyObject) sig.parameters).Length();
						if (arg.TryGetValue(out object data) && parameterCount == 1)
						{
							method.Invoke(data.ToPython());
						}  
						else
						{	
							
							method.Invoke();	
						}
					}
				}, callback);
			} else {
				Debug.LogError($"[PythonScriptSystem] Missing callback metadata for {inCallbackId}");
			}
		}
		
		#region Control

		/// <summary>
		/// Replace restarts all three coroutines from the beginning.
		/// </summary>
		public void BeginUpdating() {
			m_JobUpdateRoutine.Replace(UpdateSystem());
			m_GeneralPerFrameRoutine.Replace(PerFrameUpdates());
			m_ForwardIORoutine.Replace(ForwardIO());
		}

		/// <summary>
		/// Stops only the coroutines; Python tasks that are already running keep going.
		/// </summary>
		public void StopUpdating() {
			m_JobUpdateRoutine.Stop();
			m_GeneralPerFrameRoutine.Stop();
			m_ForwardIORoutine.Stop();
		}

		#endregion
		
		#region Update

		// updates either every frame or on a configured time interval
		private IEnumerator UpdateSystem() {
			// Jobs are collected and run after the loop because RemoveJob edits m_Scripts, which
			// cannot change while it is being enumerated.
			List<(IJob, Handle, Script)> workOrders = new List<(IJob, Handle, Script)>();
			while (true) {
				foreach (var (handle, script) in m_Scripts) {
					if (script.state.TryGetJobInfo(out var jobInfo)) {
						float jobElapsed = Time.time - jobInfo.startTime;
						// A stage with no entry in stageTable never times out.
						float jobTimeout = (m_ScriptConfigObject.stageTable.TryGetValue(script.state.stage,
							out var stageInfo)) ? (stageInfo.timeoutDuration) : (float.PositiveInfinity);
						// A timeout of zero or less disables the check. With a Loading timeout of
						// 5 and a job started at 10.0, at 15.2 the elapsed 5.2 exceeds 5, so the
						// job is interrupted and removal is queued.
						if (jobTimeout > 0 && jobElapsed > jobTimeout) {
							InterruptScript(jobInfo, script.state.stage);
							// Dropping queued jobs makes removal the only thing that follows the
							// interrupt.
							script.workList.Clear();
							// since stdout might get flushed, and the python thread is still messing around,
							//  we need to yank this away before something dumb happens
							
							workOrders.Add((PythonScriptSystem.JobFactory.RemoveJob(), handle, script));
						}
					}
					else if (script.workList.TryDequeue(out var job)) {
						// if we're not waiting for the script to finish an operation,
						//  execute the next available job
						workOrders.Add((job, handle, script));
					}
				}

				foreach (var (job, handle, script) in workOrders) {
					job.DoJob(this, handle, script);
				}
				// The cycle waits in real seconds.
				workOrders.Clear();
				// default config is every 0.16 seconds
				yield return Routine.WaitRealSeconds(m_ScriptConfigObject.config.updateCycleTime);
			}
		}
		
		// updates every frame
		private IEnumerator PerFrameUpdates() {
			// Each routine advances once per frame and is removed once MoveNext returns false. A
			// routine must not add or remove scripts synchronously, because m_Scripts is being
			// enumerated.
			while (true) {
				foreach (var (handle, script) in m_Scripts) {
					foreach (var (taskId, routine) in script.mainThreadTasks) {
						if (!routine.MoveNext()) {
							script.mainThreadTasks.TryRemove(taskId, out _);
						}
					}
				}
				yield return null;
			}
		}
		
		#endregion
		
		#region Stage

		// basically a state machine
		public enum StageId
		{
			Loading,
			Starting,
			Updating,
			/// <summary>
			/// Set by StopScript under WaitForQuit and reported by IsScriptQuitting.
			/// </summary>
			Quitting,
			/// <summary>
			/// Set by RemoveJob and QuitAllScriptsImmediately after the script leaves m_Scripts.
			/// </summary>
			Removed,
			HandlingMessage
		}
		
		// timeout stage
		[Serializable]
		public struct Stage
		{
			// stage id
			public StageId id;
			
			// stage timeout duration, in seconds
			public int timeoutDuration;
		}

		#endregion
		
		#region Callback

		// callback
		public enum CallbackId
		{
			Start,
			Update,
			Quit,
			SendMessage
		}

		/// <summary>
		/// CallFunction looks up functionName in the script's scope and runs it under the stage,
		/// whose stageTable entry sets the timeout.
		/// </summary>
		[Serializable]
		public struct Callback
		{
			// callback id
			public CallbackId id;
			
			// scope method name
			public string functionName;

			// yell at timeout if nothing gets finished by then
			public StageId stage;
		}

		#endregion

		#region JobInfo

		/// <summary>
		/// A pythonThreadId of zero means no Python thread is attached. startTime is in Time.time
		/// seconds, and UpdateSystem measures elapsed time against it.
		/// </summary>
		private struct JobInfo {
			public Task task;
			public ulong pythonThreadId;
			public float startTime;
		}

		#endregion
	}
}
