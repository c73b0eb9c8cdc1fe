/*
 * Provides category-filtered logging on top of UnityEngine.Debug. A selector such as W(cat) or
 * L(cat) returns either the matching Unity log method or a no-op. It also records in static fields
 * whether the next message will be written, whether it is fatal, and its category. Format reads
 * those fields, so the selector must run first, as in W(cat)(Format(...)), where C# evaluates the
 * delegate before its argument. Enum categories become string keys through ToLogHash, and each
 * change to the enabled set is broadcast as an event and to the script profiler.
 */
using System;
using System.Collections.Generic;
using System.Text;

using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio.Profiling;

namespace TaldaRio {
	public static class PSLog {
		/// <summary>
		/// Error and Fatal bypass category filtering in CanLog; Debug, Log and Warn need an enabled
		/// or empty category.
		/// </summary>
		public enum ELogType {
			Debug,
			Log,
			Warn,
			Error,
			Fatal
		}

		public delegate void DebugLogger(string message);
		/// <summary>
		/// Returned by selectors when a message is filtered out, so the caller's invocation is
		/// harmless.
		/// </summary>
		static DebugLogger noop = logNoop;
		/// <summary>
		/// Maps each log type to the UnityEngine.Debug method that emits it; Debug-level messages
		/// go out through UnityEngine.Debug.Log.
		/// </summary>
		static Dictionary<ELogType, DebugLogger> loggermap = new Dictionary<ELogType, DebugLogger>()
		{
			{
				ELogType.Debug,
				UnityEngine.Debug.Log
			},
			{
				ELogType.Log,
				UnityEngine.Debug.Log
			},
			{
				ELogType.Warn,
				UnityEngine.Debug.LogWarning
			},
			{
				ELogType.Error,
				UnityEngine.Debug.LogError
			},
			{
				ELogType.Fatal,
				UnityEngine.Debug.LogError
			}
		};
		/// <summary>
		/// Holds enabled category keys: ToLogHash strings for enum categories, or the raw strings
		/// passed to the string overloads.
		/// </summary>
		static HashSet<string> logCategories = new HashSet<string>();

		/// <summary>
		/// Filled lazily by IsAdmin; while the singleton is missing it stays null and each call
		/// retries the lookup.
		/// </summary>
		static GameClient cachedGameClient;

		/// <summary>
		/// These two caches must stay declared before alwaysEnabledCategories, since static
		/// initializers run in text order and that set's initializer calls ToLogHash, which writes
		/// to both.
		/// </summary>
		static Dictionary<int, string> enumLUT = new Dictionary<int, string>();
		static Dictionary<string, string> hashReadableName = new Dictionary<string, string>();

		// Explict Enum as there are cases where we may want to enforce the
		// log category to the log system regardless of what may be enabled.
		static HashSet<string> alwaysEnabledCategories = new HashSet<string> {
			PSLog.ToLogHash(CommonLogCategories.RESTClient),
			PSLog.ToLogHash(CommonLogCategories.HTTP),
			PSLog.ToLogHash(CommonLogCategories.HTTPVerbose),
			PSLog.ToLogHash(CommonLogCategories.Connection)
		};

		/// <summary>
		/// Returns the live set, so edits made through it skip OnCategoriesChanged.
		/// </summary>
		public static HashSet<string> EnabledCategories {
			get { return logCategories; }
		}

		// Hash an enum value to a string for Map lookup.
		// Caches the name and the original enum value with the hash
		public static string ToLogHash(Enum logCat) {
			// The cache is keyed only by this XOR of the enum type's hash and the value's hash.
			// The first key string computed for a given hash is returned on every later call with
			// that hash.
			var hash = logCat.GetType().GetHashCode() ^ logCat.GetHashCode();
			string string_key;
			if (!enumLUT.TryGetValue(hash, out string_key)) {
				string_key = logCat.Name(asCode:true, overwriteEmpty:true);

				// Cache the result
				enumLUT[hash] = string_key;
				// Keeps the readable name that GetFormatLogCat prints in place of the key.
				hashReadableName[string_key] = logCat.Name(asCode:false, overwriteEmpty:false);
			}
			return string_key;
		}


		/// <summary>
		/// Every path that changes the enabled set ends here, either per change or once after a
		/// bulk update with notifyChanged false.
		/// </summary>
		static void OnCategoriesChanged() {
			PersistentEventManager<GlobalEventManager>.TriggerEvent(new OnLogCategoriesChangeEvent());

			// Update the CPU profiler with new log categories
			ScriptProfiler.RefreshLogCat();
		}

		public static void Init() {
			UnityEngine.Application.lowMemory += OnLowMemory;
			InitCategories();

			PSLogStream.Init();
			if (shutdownListener == null) {
				// The delegate is cached in a field so the same instance is handed to
				// AddListenerOnce on every Init.
				shutdownListener = OnShutdown;
			}
			PersistentEventManager<GlobalEventManager>.AddListenerOnce(shutdownListener);
		}

		static EventDelegate<AppLifeCycleShutdownEvent> shutdownListener;

		static void ClearDelegates() {
			UnityEngine.Application.lowMemory -= OnLowMemory;
		}

		static void OnShutdown(AppLifeCycleShutdownEvent e) {
			ClearDelegates();
		}

		static void OnLowMemory() {
			// Uses the normal selector-then-Format pattern under the Core category before
			// unloading assets.
			W(CommonLogCategories.Core)(Format("Low memory! Forces asset unload."));
			Scene.UnloadUnusedAssets();
		}

		/// <summary>
		/// Rebuilds the set from scratch, enabling only entries whose preference is on. It notifies
		/// once at the end, even when there are no log settings.
		/// </summary>
		public static void InitCategories() {
			logCategories.Clear();

			var projSettings = BaseSettings<ProjectSettings>.GetInstance();
			var settings = projSettings.GameSettings.LogSettings;
			if (settings != null) {
				foreach (var cent in settings.LogCategories) {
					if (AdminLogMenu.IsEnabledPref(cent)) {
						EnableLogCat(cent.Category, notifyChanged:false);
					}
				}
			}
			
			OnCategoriesChanged();
		}

		/// <summary>
		/// Adds every configured category without clearing the set first. It notifies only when
		/// settings exist.
		/// </summary>
		public static void EnableAll() {
			var projSettings = BaseSettings<ProjectSettings>.GetInstance();
			var settings = projSettings.GameSettings.LogSettings;
			if (settings != null) {
				foreach (var cent in settings.LogCategories) {
					EnableLogCat(cent.Category, notifyChanged:false);
				}
				
                OnCategoriesChanged();
			}
		}

		public static void DisableAll() {
			logCategories.Clear();
			OnCategoriesChanged();
		}

		static bool IsAdmin() {
			if (cachedGameClient == null) {
				cachedGameClient = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance;
			}
			// Yields false whenever no GameClient instance is available, so admin-only variants
			// then log nothing.
			return (cachedGameClient != null && cachedGameClient.IsPlayerAdmin());
		}

		/// <summary>
		/// An empty category falls back to the one saved by the last selector, so ":Core: text"
		/// appears without the caller repeating it. A fatal message gets ":FATAL:Core: text".
		/// </summary>
		static string FormatInternal(string logCat, string message, object[] args) {
			logCat = GetFormatLogCat(logCat);
			return PostFormat(
				!willLog ? 
					null : 
					string.Format(":{0}: {1}", willBeFatal ? string.Format("FATAL:{0}", logCat) : logCat, message.Format(args))
			);
		}

		/// <summary>
		/// Uses the enum's ToString as the category, not the cached readable name. Any exception
		/// thrown while formatting is logged and turns into a null result.
		/// </summary>
		public static string Format(Enum logCat, string message, params object[] args) {
            try {
				return !willLog ? 
					null : 
					FormatInternal(logCat.ToString(), message, args)
				;
			} catch (Exception e) {
				DebugUtils.LogException("Failed to format log", e);
            }
            return null;
        }

        /// <summary>
        /// The argument function is invoked only when the pending message will be written, so
        /// costly arguments are skipped for filtered logs.
        /// </summary>
        public static string Format(Enum logCat, string message, System.Func<object[]> args) {
            try {
	            return !willLog ? 
	            	null :
	            	FormatInternal(logCat.ToString(), message, args());
            } catch (Exception e) {
	            DebugUtils.LogException("Failed to format log with function arguments", e);
            }
            return null;
        }

		public static double Now() {
			return TimeUtils.RealTimeSeconds;
		}

		/// <summary>
		/// For a fatal message, the exception stored by Fatal is also reported through DebugUtils.
		/// The result looks like "[12.5] :Core: text at &lt;stack trace&gt;".
		/// </summary>
		static string PostFormat(string message) {
			if (willBeFatal) {
				DebugUtils.LogException(message, fatalException);
			}
			return string.Format("[{0}] {1} at {2}", Now(), message, GetStackTrace());
		}

		static string GetFormatLogCat(string logCat) {
			// Only an empty explicit category triggers the fallback. The fallback uses the
			// readable name when ToLogHash cached one, else the saved key as is.
			if (string.IsNullOrEmpty(logCat) && !string.IsNullOrEmpty(nextLogCat)) {
				return hashReadableName.ContainsKey(nextLogCat) ? hashReadableName[nextLogCat] : nextLogCat;
			}
			return logCat;
		}

		/// <summary>
		/// Unlike the enum overloads, this one has no try/catch, so a formatting exception reaches
		/// the caller.
		/// </summary>
		public static string Format(string message, params object[] args) {
			return !willLog ? null : FormatInternal(null, message, args);
		}

        public static string Format(string message, System.Func<object[]> args) {
            return !willLog ? null : FormatInternal(null, message, args());
        }

        static void logNoop(string Message) {}

		/// <summary>
		/// A message passes only if cond holds, CanLog approves, and the type has a Unity method.
		/// Otherwise all three pending fields are reset, so a following Format returns null.
		/// </summary>
		static DebugLogger Log(ELogType logType, string logCat = null, bool cond = true) {
			if (cond && CanLog(logType, logCat) && loggermap.ContainsKey(logType)) {
				willLog = true;
				willBeFatal = logType == ELogType.Fatal;
				nextLogCat = logCat;
				return loggermap[logType];
			}
			willLog = false;
			willBeFatal = false;
			nextLogCat = null;
			return noop;
		}
		/// <summary>
		/// Shared between one selector call and the next Format call. A Format made with no
		/// selector first acts on whatever the last selector left.
		/// </summary>
		static bool willLog;
		static bool willBeFatal;
		static Exception fatalException;
		static string nextLogCat;

		// Debug
		public static DebugLogger Debug(string logCat = null, bool cond=true) {
			return Log(ELogType.Debug, logCat, cond);
		}
		public static DebugLogger Debug(Enum logCat, bool cond=true) {
			return Debug(PSLog.ToLogHash(logCat), cond: cond);
		}

		public static DebugLogger D(string logCat = null, bool cond=true) {
			return Debug(logCat, cond: cond);
		}
		public static DebugLogger D(Enum logCat, bool cond=true) {
			return Debug(PSLog.ToLogHash(logCat), cond: cond);
		}

		// Debug Admin
		public static DebugLogger DebugA(string logCat = null, bool cond=true) {
			// The admin check runs before cond, so IsAdmin is called even when cond is false.
			return Debug(logCat, cond: IsAdmin() && cond);
		}
		public static DebugLogger DebugA(Enum logCat, bool cond=true) {
			return DebugA(PSLog.ToLogHash(logCat), cond: cond);
		}

		public static DebugLogger DA(string logCat = null, bool cond=true) {
			return DebugA(logCat, cond: cond);
		}
		public static DebugLogger DA(Enum logCat, bool cond=true) {
			return DebugA(PSLog.ToLogHash(logCat), cond: cond);
		}

		// Log
		public static DebugLogger Log(string logCat = null, bool cond=true) {
			return Log(ELogType.Log, logCat, cond: cond);
		}
		public static DebugLogger Log(Enum logCat, bool cond=true) {
			return Log(PSLog.ToLogHash(logCat), cond: cond);
		}

		public static DebugLogger L(string logCat = null, bool cond=true) {
			return Log(logCat, cond: cond);
		}
		public static DebugLogger L(Enum logCat, bool cond=true) {
			return Log(PSLog.ToLogHash(logCat), cond: cond);
		}

		// Log Admin
		public static DebugLogger LogA(string logCat = null, bool cond=true) {
			return Log(logCat, cond: IsAdmin() && cond);
		}
		public static DebugLogger LogA(Enum logCat, bool cond=true) {
			return LogA(PSLog.ToLogHash(logCat), cond: cond);
		}

		public static DebugLogger LA(string logCat = null, bool cond=true) {
			return LogA(logCat, cond: cond);
		}
		public static DebugLogger LA(Enum logCat, bool cond=true) {
			return LogA(PSLog.ToLogHash(logCat), cond: cond);
		}

		// Warn
		public static DebugLogger Warn(string logCat = null, bool cond=true) {
			return Log(ELogType.Warn, logCat, cond: cond);
		}
		public static DebugLogger Warn(Enum logCat, bool cond=true) {
			return Warn(PSLog.ToLogHash(logCat), cond: cond);
		}

		public static DebugLogger W(string logCat = null, bool cond=true) {
			return Warn(logCat, cond: cond);
		}
		public static DebugLogger W(Enum logCat, bool cond=true) {
			return Warn(PSLog.ToLogHash(logCat), cond: cond);
		}

		// Warn Admin
		public static DebugLogger WarnA(string logCat = null, bool cond=true) {
			return Warn(logCat, cond: IsAdmin() && cond);
		}
		public static DebugLogger WarnA(Enum logCat, bool cond=true) {
			return WarnA(PSLog.ToLogHash(logCat), cond: cond);
		}

		public static DebugLogger WA(string logCat = null, bool cond=true) {
			return WarnA(logCat, cond: cond);
		}
		public static DebugLogger WA(Enum logCat, bool cond=true) {
			return WarnA(PSLog.ToLogHash(logCat), cond: cond);
		}

		// Error
		public static DebugLogger Error(string logCat = null, bool cond=true) {
			return Log(ELogType.Error, logCat, cond: cond);
		}
		public static DebugLogger Error(Enum logCat, bool cond=true) {
			return Error(PSLog.ToLogHash(logCat), cond: cond);
		}

		public static DebugLogger E(string logCat = null, bool cond=true) {
			return Error(logCat, cond: cond);
		}
		public static DebugLogger E(Enum logCat, bool cond=true) {
			return Error(PSLog.ToLogHash(logCat), cond: cond);
		}

		// Error Admin
		public static DebugLogger ErrorA(string logCat = null, bool cond=true) {
			return Error(logCat, cond: IsAdmin() && cond);
		}
		public static DebugLogger ErrorA(Enum logCat, bool cond=true) {
			return ErrorA(PSLog.ToLogHash(logCat), cond: cond);
		}

		public static DebugLogger EA(string logCat = null, bool cond=true) {
			return ErrorA(logCat, cond: cond);
		}
		public static DebugLogger EA(Enum logCat, bool cond=true) {
			return ErrorA(PSLog.ToLogHash(logCat), cond: cond);
		}

		// Fatal
		public static DebugLogger Fatal(string logCat = null, bool cond=true, Exception e=null) {
			// Stored before filtering, so even a suppressed Fatal call replaces the exception kept
			// from the previous one.
			fatalException = e;
			return Log(ELogType.Fatal, logCat, cond: cond);
		}
		public static DebugLogger Fatal(Enum logCat, bool cond=true, Exception e=null) {
			return Fatal(PSLog.ToLogHash(logCat), e:e, cond: cond);
		}

		public static DebugLogger F(string logCat = null, bool cond=true, Exception e=null) {
			return Fatal(logCat, e:e, cond: cond);
		}
		public static DebugLogger F(Enum logCat, bool cond=true, Exception e=null) {
			return Fatal(PSLog.ToLogHash(logCat), e:e, cond: cond);
		}

		// Fatal Admin
		public static DebugLogger FatalA(string logCat = null, bool cond=true, Exception e=null) {
			return Fatal(logCat, e:e, cond: IsAdmin() && cond);
		}
		public static DebugLogger FatalA(Enum logCat, bool cond=true, Exception e=null) {
			return FatalA(PSLog.ToLogHash(logCat), e:e, cond: cond);
		}

		public static DebugLogger FA(string logCat = null, bool cond=true, Exception e=null) {
			return FatalA(logCat, e:e, cond: cond);
		}
		public static DebugLogger FA(Enum logCat, bool cond=true, Exception e=null) {
			return FatalA(PSLog.ToLogHash(logCat), e:e, cond: cond);
		}

		public static string GetStackTrace() {
			return UnityEngine.StackTraceUtility.ExtractStackTrace();
		}

		public static void StackTrace(Enum logCat) {
			var trace = GetStackTrace();
			var trace_lines = new StringBuilder();
			var lines = trace.Split('\n');
			// Skips the first and last pieces of the split trace and prefixes every remaining line
			// with the category name.
			for (int i = 1; i < lines.Length - 1; i++) {
				trace_lines.AppendLine(string.Format("{0}: {1}", logCat.ToString(), lines[i]));
			}
			// Passes the text straight to the logger without Format, so no timestamp or trailing
			// stack trace is added.
			Log(logCat)(trace_lines.ToString());
		}

		public static bool CanLog(ELogType logType, string logCat) {
			// Error and Fatal always pass, so disabling a category never hides them.
			return (logType == ELogType.Error || logType == ELogType.Fatal || IsEnabled(logCat));
		}

		public static bool CanLog(ELogType logType, Enum logCat) {
			return CanLog(logType, PSLog.ToLogHash(logCat));
		}

		public static bool IsEnabled(string logCat) {
			// Categories listed in alwaysEnabledCategories pass even after DisableAll or
			// SuppressLogCat.
			if (alwaysEnabledCategories.Contains(logCat)) {
				return true;
			}
			// A null or empty category counts as enabled, so uncategorized logs are always shown.
			return string.IsNullOrEmpty(logCat) || logCategories.Contains(logCat);
		}

		public static bool IsEnabled(Enum logCat) {
			return PSLog.IsEnabled(PSLog.ToLogHash(logCat));
		}

		// logCat can be null to specify no logcat
		public static void EnableLogCat(string logCat, bool notifyChanged = true) {
			// Null or empty names are ignored and trigger no notification.
			if (!string.IsNullOrEmpty(logCat)) {
				logCategories.Set(logCat);
				if (notifyChanged) {
					PSLog.OnCategoriesChanged();
				}
			}
		}

		public static void EnableLogCat(Enum logCat, bool notifyChanged = true) {
			PSLog.EnableLogCat(PSLog.ToLogHash(logCat), notifyChanged);
		}

		public static void SuppressLogCat(string logCat, bool notifyChanged = true) {
			// Notifies only when the category was actually present and removed.
			if (!string.IsNullOrEmpty(logCat) && logCategories.Contains(logCat)) {
				logCategories.Remove(logCat);
				if (notifyChanged) {
					PSLog.OnCategoriesChanged();
				}
			}
		}

		public static void SuppressLogCat(Enum logCat, bool notifyChanged = true) {
			PSLog.SuppressLogCat(PSLog.ToLogHash(logCat), notifyChanged);
		}
	}
}
