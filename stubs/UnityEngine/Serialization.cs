// Stands in for Unity's serialization helpers: JsonUtility (Newtonsoft with Unity's field rules), ISerializationCallbackReceiver,
// UnityException, StackTraceUtility, FormerlySerializedAs; and the namespace UnityEngine.SocialPlatforms that a using names.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	public static class JsonUtility
	{
		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			(obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Resources.Settings);
		}
		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			object o = JsonConvert.DeserializeObject(json, type, Resources.Settings);
			(o as ISerializationCallbackReceiver)?.OnAfterDeserialize();
			return o;
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			JsonSerializer.Create(Resources.Settings).Populate(new System.IO.StringReader(json), objectToOverwrite);
			(objectToOverwrite as ISerializationCallbackReceiver)?.OnAfterDeserialize();
		}
	}

	public class UnityException : Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
		public UnityException(string message, Exception inner) : base(message, inner) { }
	}

	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() => Environment.StackTrace;
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
		public string oldName { get; }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform { }
}
