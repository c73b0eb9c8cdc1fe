// Stands in for Unity's UnityEngine.Screen (a fixed 1280x720 display).
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get; set; } = 160f;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }
}
