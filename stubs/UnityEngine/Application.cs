// Stands in for Unity's UnityEngine.Application (platform facts, data paths, log events, URLs).
using System;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public delegate void LowMemoryCallback();
		public static event LogCallback logMessageReceivedThreaded;
		public static event LowMemoryCallback lowMemory;
		// no deep links reach this player
		public static event Action<string> deepLinkActivated;
		static LogCallback s_Registered;
		public static void RegisterLogCallback(LogCallback handler) { s_Registered = handler; }
		[ThreadStatic] static bool s_InLog;
		internal static void RaiseLog(string text, string stack, LogType type)
		{
			if (s_InLog) return;
			s_InLog = true;
			try { s_Registered?.Invoke(text, stack, type); logMessageReceivedThreaded?.Invoke(text, stack, type); }
			finally { s_InLog = false; }
		}

		/// <summary>
		/// Fixed at true here; Unity gives false in the editor outside Play mode.
		/// </summary>
		public static bool isPlaying => true;
		/// <summary>
		/// Fixed at Android here; Unity reports the platform the player actually runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static string unityVersion => "2017.4.0f1";
		public static string identifier => "com.game.bingo";
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;
		public static string persistentDataPath { get { System.IO.Directory.CreateDirectory(Engine.DataPath); return Engine.DataPath; } }
		public static string dataPath => AppContext.BaseDirectory;
		public static string streamingAssetsPath => System.IO.Path.Combine(Engine.ResourcesPath, "StreamingAssets");
		// no browser here: the URL is logged
		public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
		// the behaviours hear OnApplicationQuit, then quitting is raised (the player may end on it)
		public static event Action quitting;
		/// <summary>
		/// Returns without ending the program and calls OnApplicationQuit at once, whereas Unity's
		/// Quit shuts the player down (and is ignored in the editor).
		/// </summary>
		public static void Quit()
		{
			foreach (MonoBehaviour b in Engine.s_Behaviours.ToArray()) if (b) Engine.Invoke(b, "OnApplicationQuit", null);
			quitting?.Invoke();
		}
	}

	public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20 }
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian,
		Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish,
		Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
	}
}
