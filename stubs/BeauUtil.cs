// Stand-in for the BeauUtil library: the singleton made from a resource, the two attributes and
// the Nullable TryGet that the project calls, written from those calls.
using System;
using System.Reflection;
using UnityEngine;

namespace BeauUtil {
	/// <summary>
	/// The resource that the singleton is made from when none exists yet.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ResourcePrefabAttribute : Attribute {
		public readonly string path;

		public ResourcePrefabAttribute(string path) {
			this.path = path;
		}
	}

	/// <summary>
	/// Shown but not editable in the inspector.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ReadOnlyAttribute : Attribute {
	}

	public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T> {
		static T s_Instance;

		/// <summary>
		/// The existing instance; else, for a [ResourcePrefab] class, one made from its resource
		/// and woken.
		/// </summary>
		public static T I {
			get {
				if (s_Instance == null) {
					var prefab = typeof(T).GetCustomAttribute<ResourcePrefabAttribute>();
					if (prefab != null) {
						Resources.Load<T>(prefab.path)?.Awake();
					}
				}
				return s_Instance;
			}
		}

		protected virtual void Awake() {
			s_Instance = (T) this;
		}
	}

	public static class NullableExtensions {
		public static bool TryGet<T>(this T? value, out T result) where T : struct {
			result = value.GetValueOrDefault();
			return value.HasValue;
		}
	}
}
