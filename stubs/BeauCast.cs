// Stand-in for the BeauCast messaging library: declared message types broadcast to registered
// listeners, written from the project's calls.
using System;
using System.Collections.Generic;

namespace BeauCast {
	public readonly struct MsgType {
		public readonly string name;

		internal MsgType(string name) {
			this.name = name;
		}
	}

	public static class MsgType<T> {
		public static MsgType Declare(string name) => new MsgType(name);
	}

	public class Messenger {
		public static readonly Messenger Root = new Messenger();

		readonly Dictionary<MsgType, Action> m_Listeners = new Dictionary<MsgType, Action>();

		public void Register(MsgType type, Action listener) {
			m_Listeners.TryGetValue(type, out var listeners);
			m_Listeners[type] = listeners + listener;
		}

		public void Broadcast(MsgType type) {
			if (m_Listeners.TryGetValue(type, out var listeners)) {
				listeners();
			}
		}
	}
}
