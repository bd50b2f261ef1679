// Stand-in for the Unity engine (UnityEngine), the host of this runtime. It holds only the members
// that the project calls, written from those calls: a console log, settable folders, the quit
// event, a clock, JSON through System.Text.Json and resources read from JSON files.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine {
	public class Object {
	}

	public class ScriptableObject : Object {
	}

	public class MonoBehaviour : Object {
	}

	/// <summary>
	/// Marks a non-public field that is serialized all the same.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute {
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute {
		public string menuName { get; set; }
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
	}

	public static class Application {
		/// <summary>
		/// Both folders sit outside the source tree by default; a host or a test may point them
		/// elsewhere.
		/// </summary>
		public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static string persistentDataPath { get; set; } = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "dralavex");

		public static event Action quitting;

		/// <summary>
		/// Raises quitting, as the engine does before the player closes.
		/// </summary>
		public static void Quit() => quitting?.Invoke();
	}

	public static class Time {
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();

		/// <summary>
		/// Seconds since start.
		/// </summary>
		public static float time => (float) s_Clock.Elapsed.TotalSeconds;
	}

	/// <summary>
	/// Fields are serialized as the engine does: public ones and [SerializeField] ones, no
	/// properties; a field missing from the text keeps its default.
	/// </summary>
	public static class JsonUtility {
		static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions {
			IncludeFields = true,
			TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { SerializedFieldsOnly } },
		};

		public static string ToJson(object obj, bool prettyPrint) =>
			JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions(s_Options) { WriteIndented = prettyPrint });

		public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, s_Options);

		static void SerializedFieldsOnly(JsonTypeInfo info) {
			if (info.Kind != JsonTypeInfoKind.Object) {
				return;
			}
			for (int i = info.Properties.Count - 1; i >= 0; i--) {
				if (info.Properties[i].AttributeProvider is not FieldInfo) {
					info.Properties.RemoveAt(i);
				}
			}
			foreach (var field in info.Type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic)) {
				if (field.IsDefined(typeof(SerializeField))) {
					var property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
					property.Get = field.GetValue;
					property.Set = field.SetValue;
					info.Properties.Add(property);
				}
			}
		}
	}

	/// <summary>
	/// A resource is a JSON file of the object's serialized fields under Resources/ beside the
	/// program, named by its path without the extension; a missing one loads as null.
	/// </summary>
	public static class Resources {
		public static T Load<T>(string path) where T : Object {
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			return File.Exists(file) ? JsonUtility.FromJson<T>(File.ReadAllText(file)) : null;
		}
	}
}
