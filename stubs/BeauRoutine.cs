// Stand-in for the BeauRoutine library: routines that the host advances once a frame, written
// from the project's calls. The host's frame step is RunFrame.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace BeauRoutine {
	/// <summary>
	/// A handle to a running routine. Yielding null waits a frame; a yielded IEnumerator runs
	/// nested until it ends.
	/// </summary>
	public struct Routine {
		static readonly Dictionary<ulong, Stack<IEnumerator>> s_Running = new Dictionary<ulong, Stack<IEnumerator>>();
		static ulong s_LastId;

		ulong m_Id;

		public void Replace(IEnumerator routine) {
			Stop();
			m_Id = ++s_LastId;
			s_Running[m_Id] = new Stack<IEnumerator>(new[] { routine });
		}

		public void Stop() {
			s_Running.Remove(m_Id);
			m_Id = 0;
		}

		public bool Exists() => s_Running.ContainsKey(m_Id);

		public static IEnumerator WaitRealSeconds(float seconds) {
			var clock = Stopwatch.StartNew();
			while (clock.Elapsed.TotalSeconds < seconds) {
				yield return null;
			}
		}

		/// <summary>
		/// Advances every running routine by one frame, on the calling (main) thread.
		/// </summary>
		public static void RunFrame() {
			foreach (var id in s_Running.Keys.ToArray()) {
				if (s_Running.TryGetValue(id, out var stack)) {
					Advance(id, stack);
				}
			}
		}

		static void Advance(ulong id, Stack<IEnumerator> stack) {
			while (stack.Count > 0 && s_Running.ContainsKey(id)) {
				var top = stack.Peek();
				if (!top.MoveNext()) {
					stack.Pop();
				}
				else if (top.Current is IEnumerator nested) {
					stack.Push(nested);
				}
				else {
					return;
				}
			}
			if (stack.Count == 0) {
				s_Running.Remove(id);
			}
		}
	}
}
