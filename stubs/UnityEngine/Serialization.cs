// Stands in for Unity's serialization helpers: ISerializationCallbackReceiver,
// UnityException, StackTraceUtility, FormerlySerializedAs; and the namespace UnityEngine.SocialPlatforms that a using names.
using System;

namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	public class UnityException : Exception
	{
		public UnityException() { }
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
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform { }
}
