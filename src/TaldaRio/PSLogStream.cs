using System;
using System.IO;
using System.Timers;

using UnityEngine;

using TaldaRio.Events;
using TaldaRio.Extensions;

namespace TaldaRio {
    /// <summary>
    /// Static sink that mirrors every Unity log message into a file under the persistent data path;
    /// fileStream is null whenever no file is open.
    /// </summary>
    public static class PSLogStream {
		public const string LOG_FOLDER = "logs";
		public const string LOG_NAME = "game.log";
		public const string PREV_LOG_NAME = "prev_game.log";
		public const int FLUSH_THRESHOLD = 1;

		/// <summary>
		/// Safe to call repeatedly: a second call does nothing while a stream is open, and nothing
		/// runs outside play mode.
		/// </summary>
		public static void Init() {
			// Prevent start up when not playing
			if (fileStream == null && Application.isPlaying) {
				// Make sure to create the logs folder
				var logDir = Utils.CombinePaths(Application.persistentDataPath, LOG_FOLDER);
				try {
					Utils.CreateDirs(logDir);

					// Bind to the shutdown event.
					if (shutdownListener == null) {
						// The delegate is cached so the same instance is later passed to
						// RemoveListener; a fresh method-group conversion would not match by
						// reference.
						shutdownListener = OnShutdown;
					}
					PersistentEventManager<GlobalEventManager>.AddListenerOnce(shutdownListener);

					// Keep the previous log as a backup.
					var logFilePath = Utils.CombinePaths(logDir, LOG_NAME);
					var oldLogPath = Utils.CombinePaths(logDir, PREV_LOG_NAME);
					// Runs before the writer is created, because opening the writer truncates
					// game.log and the previous session would otherwise be lost.
					Utils.CopyTo(logFilePath, oldLogPath);

					// Make sure that Unity will not clear out the log file.
					fileStream = new StreamWriter(logFilePath);

					// Building a stream header.
					fileStream.WriteLine("============================================================");
					// DateTime.Now is local device time, so headers from different devices are not
					// directly comparable.
					fileStream.WriteLine("Startup {0}".Fmt(DateTime.Now));
					fileStream.WriteLine("============================================================");
					fileStream.WriteLine();
					fileStream.WriteLine("Game:");
					fileStream.WriteLine(" - Name: {0}".Fmt(ProjectSettings.GetGameName()));
					fileStream.WriteLine(" - Env: {0}".Fmt(ProjectSettings.GetEnvironmentLabel()));
					fileStream.WriteLine(" - Platform: {0}".Fmt(ProjectSettings.GetPlatformLabel()));
					fileStream.WriteLine(" - Version: {0}".Fmt(ProjectSettings.GetGameVersionLabel()));
					fileStream.WriteLine();
					fileStream.WriteLine("Device:");
					fileStream.WriteLine(" - DPI: {0}".Fmt(Screen.dpi));
					fileStream.WriteLine(" - Resolution: {0}x{1}".Fmt(Screen.width, Screen.height));
					fileStream.WriteLine(" - TK2D Platform: {0}".Fmt(tk2dSystem.CurrentPlatform));
					fileStream.WriteLine(" - Memory: {0}".Fmt(SystemInfo.systemMemorySize));
					fileStream.WriteLine(" - GPU Memory: {0}".Fmt(SystemInfo.graphicsMemorySize));
					fileStream.WriteLine(" - CPU: {0} {1}".Fmt(SystemInfo.processorType, SystemInfo.processorCount));
					fileStream.WriteLine(" - Model: {0} {1} {2}".Fmt(SystemInfo.deviceModel, SystemInfo.deviceName, SystemInfo.deviceType));
					fileStream.WriteLine(" - OS: {0}".Fmt(SystemInfo.operatingSystem));
					fileStream.WriteLine(" - Locale: {0}".Fmt(PriroVio.PSPluginController.GetDeviceLocale()));
					fileStream.WriteLine();
					fileStream.Flush();
					
					

					// With AutoFlush set, every WriteLine reaches the file, so only HandleLog is
					// bound and the counted branch is not taken.
					fileStream.AutoFlush = true;
					if (fileStream.AutoFlush) {
						if (logListener == null) {
							logListener = HandleLog;
						}
						// The threaded callback can fire from any thread, which is why every write
						// and flush locks on the writer.
						Application.logMessageReceivedThreaded += logListener;
					} else {
						if (logCountListener == null) {
							logCountListener = HandleLogCounted;
						}
						Application.logMessageReceivedThreaded += logCountListener;
					}
				} catch (Exception e) {
					// Clear the binding whenever even just initializing the file fails. No need for both!
					if (shutdownListener == null) {
						// Creates the same cached delegates as the success path so the removals
						// below match whatever was added before the failure.
						shutdownListener = OnShutdown;
					}
					PersistentEventManager<GlobalEventManager>.RemoveListener(shutdownListener);

					// Remove any binds on logging.
					if (logListener == null) {
						logListener = HandleLog;
					}
					Application.logMessageReceivedThreaded -= logListener;
					if (logCountListener == null) {
						logCountListener = HandleLogCounted;
					}
					Application.logMessageReceivedThreaded -= logCountListener;
					// Nulling the writer turns WriteLog into a no-op, so the failure report below
					// does not reach the file.
					fileStream = null;
					PSLog.F(CommonLogCategories.Core, e: e)(PSLog.Format("Failed to initialize log stream"));
				}
			}
		}

		static void CloseStream() {
			if (fileStream != null) {
				// Locks the writer itself, so a close cannot interleave with a write or flush
				// running on a logging thread.
				lock (fileStream) {
					// Ensure that the file handle is freed
					// this may attempt a flush, but not a big deal at this stage.
					fileStream.Close();
					fileStream = null;
				}
			}
		}

		static void OnShutdown(AppLifeCycleShutdownEvent e) {
			CloseStream();
		}


        static void WriteLog(string message, LogType logType) {
			if (fileStream != null) {
				lock (fileStream) {
					// Each line is prefixed with the Unity LogType, e.g. "[Warning] message"; the
					// stack trace argument is not written.
					fileStream.WriteLine("[{0}] {1}".Fmt(logType, message));
				}
			}
		}

		static StreamWriter fileStream;
		static int lineCount;
		static EventDelegate<AppLifeCycleShutdownEvent> shutdownListener;
		static Application.LogCallback logListener, logCountListener;

		static void HandleLogCounted(string message, string stackTrace, LogType logType) {
			// Ensure this instance was not destroyed
			if (fileStream != null) {
				// Write the log
				WriteLog(message, logType);

				// Flush when the counter is crossed.
				lineCount++;
				// FLUSH_THRESHOLD is 1, and with a threshold of 1 every line is flushed
				// immediately.
				if (lineCount == 1) {
					lineCount = 0;
					
					// Another thread could try to close right as we flush, which results in IO error
					lock (fileStream) {
						fileStream.Flush();
					}
				}
			}
		}

		static void HandleLog(string message, string stackTrace, LogType logType) {
			WriteLog(message, logType);
		}
    }
}
