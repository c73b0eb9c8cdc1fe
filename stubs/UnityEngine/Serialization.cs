// Stands in for Unity's small helpers: ISerializationCallbackReceiver, UnityException, StackTraceUtility, FormerlySerializedAs, SocialPlatforms.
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
	/// <summary>
	/// Unlike Unity's, this attribute takes no old name and keeps none.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute
	{
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform { }
}
