// Stand-in for UnityEngine.Time: frame time advanced by Engine.Frame; timeScale scales deltaTime and time.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static int frameCount { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		internal static float levelLoadTime;

		internal static void BeginFrame(float dt)
		{
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			realtimeSinceStartup += dt;
			deltaTime = System.Math.Min(dt, maximumDeltaTime) * timeScale;
			time += deltaTime;
			frameCount++;
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledDeltaTime = unscaledTime = realtimeSinceStartup = levelLoadTime = 0f;
			frameCount = 0;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
		}
	}
}
