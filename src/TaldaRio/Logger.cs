/*
 * Log entries hold a message, a stack trace, a Unity log type and a millisecond Unix timestamp.
 * They convert to and from Hashtables with one-letter keys, so they can be stored or passed as
 * plain data and read back.
 */
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Not using UnityEngine.Debug because it doesn't give access to the stack traces.
	/// Useful for Debug Reporting e.g. Exception Handling
	/// </summary>
	/// <remarks>
	/// http://docs.unity3d.com/Documentation/ScriptReference/Application.RegisterLogCallback.html
	/// 4.2 https://groups.google.com/d/msg/unity3d/MAlGMHLNi7o/EfooqJF2alEJ
	/// </remarks>
	public class Logger
	{
		public class LogItem
		{
			public string Message;
			public string StackTrace;
			public LogType LogItemType;
			public long TimeStamp;

			public LogItem(string message, string stackTrace, LogType logType, long timestamp)
			{
				Message = message;
				StackTrace = stackTrace;
				LogItemType = logType;
				TimeStamp = timestamp;
			}

			/// <summary>
			/// Exceptions, errors and asserts count as severe, and ToString appends the stack trace
			/// only for these.
			/// </summary>
			public bool IsSevere { get { return LogItemType == LogType.Exception || LogItemType == LogType.Error || LogItemType == LogType.Assert; } }

			/// <summary>
			/// Returns null when the message is missing or empty. Other missing fields fall back to
			/// an empty stack trace, LogType.Log and timestamp 0.
			/// </summary>
			public static LogItem CreateOrNull(Hashtable hash)
			{
				var message = hash.Get("m", string.Empty);
				if(!string.IsNullOrEmpty(message))
				{
					var stackTrace = hash.Get("s", string.Empty);
					var logType = hash.GetEnum("l", LogType.Log);
					var timestamp = hash.Get<long>("t", 0);
					return new LogItem(message, stackTrace, logType, timestamp);
				}
				return null;
			}

			/// <summary>
			/// Entries that are not Hashtables, or that lack a message, are skipped, so the result
			/// can be shorter than the input.
			/// </summary>
			public static List<LogItem> CreateFromArray(ArrayList array)
			{
				var result = new List<LogItem>();

				for(var i = 0; i < array.Count; i++)
				{
					var item = array[i] as Hashtable;
					if(item != null)
					{
						var logItem = CreateOrNull(item);
						if(logItem != null) result.Add(logItem);
					}
				}

				return result;
			}

			public Hashtable ToHash()
			{
				var hash = new Hashtable();

				hash.Add("m", Message);
				if(!string.IsNullOrEmpty(StackTrace)) hash.Add("s", StackTrace);
				// The log type is stored as the enum's integer value, and the stack trace key is
				// left out entirely when the trace is empty.
				hash.Add("l", System.Convert.ToInt32(LogItemType));
				hash.Add("t", TimeStamp);

				return hash;
			}

			public override string ToString()
			{
				return string.Format("[{0:H:mm:ss}] [{1}] {2}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(TimeStamp), LogItemType, IsSevere ? string.Format("{0}\nStack:\n{1}", Message, StackTrace) : Message);
			}
		}
	}
}
