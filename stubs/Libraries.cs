// Stand-ins for the small outside libraries that the project names: Combinators' option type,
// BeauPools (imported, nothing used) and the debug console's [Command] attribute.
using System;

namespace Combinators {
	public static class Algebraic {
		/// <summary>
		/// A value that may be absent; the default holds none.
		/// </summary>
		public struct QuickOption<T> {
			bool m_HasValue;
			T m_Value;

			public bool TryGetValue(out T value) {
				value = m_Value;
				return m_HasValue;
			}
		}
	}
}

namespace BeauPools {
}

namespace Filament.Debugging {
	/// <summary>
	/// Makes a static method a debug console command.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class CommandAttribute : Attribute {
		public readonly string name;
		public readonly string description;

		public CommandAttribute(string name, string description) {
			this.name = name;
			this.description = description;
		}
	}
}
