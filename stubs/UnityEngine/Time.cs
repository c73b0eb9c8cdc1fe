// Stands in for Unity's UnityEngine.Time (frame clock advanced by Engine.Step).
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float smoothDeltaTime { get; private set; }
		/// <summary>
		/// Sums the stepped frame times, not the wall clock as Unity does.
		/// </summary>
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt; realtimeSinceStartup += dt;
			deltaTime = dt * timeScale; time += deltaTime;
			smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime * 0.8f + deltaTime * 0.2f;
		}
		internal static void Reset()
		{
			time = deltaTime = unscaledDeltaTime = smoothDeltaTime = realtimeSinceStartup = 0;
			frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f;
		}
	}
}
