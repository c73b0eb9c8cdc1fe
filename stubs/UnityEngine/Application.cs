// Stands in for Unity's UnityEngine.Application (platform facts, data paths, log events, URLs).
using System;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public delegate void LowMemoryCallback();
		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		public static event LowMemoryCallback lowMemory;
		public static event Action quitting;
		public static void RegisterLogCallback(LogCallback handler) { logMessageReceived += handler; }
		public static void RegisterLogCallbackThreaded(LogCallback handler) { logMessageReceivedThreaded += handler; }
		[ThreadStatic] static bool s_InLog;
		internal static void RaiseLog(string text, string stack, LogType type)
		{
			if (s_InLog) return;
			s_InLog = true;
			try { logMessageReceived?.Invoke(text, stack, type); logMessageReceivedThreaded?.Invoke(text, stack, type); }
			finally { s_InLog = false; }
		}

		public static bool isPlaying => true;
		public static bool isEditor => false;
		public static bool isMobilePlatform => true;
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static string unityVersion => "2017.4.0f1";
		public static string version { get; set; } = "1.0.0";
		public static string identifier { get; set; } = "com.game.bingo";
		public static string bundleIdentifier => identifier;
		public static string productName { get; set; } = "Bingo";
		public static string companyName { get; set; } = "";
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static string persistentDataPath { get { System.IO.Directory.CreateDirectory(Engine.DataPath); return Engine.DataPath; } }
		public static string temporaryCachePath => persistentDataPath;
		public static string dataPath => AppContext.BaseDirectory;
		public static string streamingAssetsPath => System.IO.Path.Combine(Engine.ResourcesPath, "StreamingAssets");
		public static string absoluteURL => "";
		public static event Action<string> OnOpenURL;
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); OnOpenURL?.Invoke(url); }
		public static void Quit() { quitting?.Invoke(); }
		public static void Quit(int exitCode) { Quit(); }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian,
		Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish,
		Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
	}
}
