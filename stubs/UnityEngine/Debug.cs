// Stands in for Unity's UnityEngine.Debug (log to stderr, raising Application's log events).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// Always false here; Unity gives true in the editor and in development builds.
		/// </summary>
		public static bool isDebugBuild => false;
		static void Write(LogType type, object message, Exception e = null)
		{
			string text = message?.ToString() ?? "Null";
			Console.Error.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
			Application.RaiseLog(text, e?.StackTrace ?? "", type);
		}
		public static void Log(object message) => Write(LogType.Log, message);
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogWarning(object message) => Write(LogType.Warning, message);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
		public static void LogError(object message) => Write(LogType.Error, message);
		public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
		public static void LogException(Exception exception) => Write(LogType.Exception, exception, exception);
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }
}
