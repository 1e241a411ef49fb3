// Stand-in for Unity's Time (frame clock advanced by Engine.Step), written from this project's calls.
namespace UnityEngine
{
	public static class Time
	{
		private static float s_timeScale = 1f;

		// Scaled time of the current frame and since the start.
		public static float deltaTime { get; private set; }

		public static float time { get; private set; }

		public static float unscaledDeltaTime { get; private set; }

		public static float unscaledTime { get; private set; }

		// Frames are stepped, not clocked: the real time since the start is the sum of the unscaled frame times.
		public static float realtimeSinceStartup { get; private set; }

		public static int frameCount { get; private set; }

		public static float timeScale
		{
			get => s_timeScale;
			set => s_timeScale = value < 0f ? 0f : value;
		}

		internal static void Advance(float _deltaTime)
		{
			frameCount++;
			unscaledDeltaTime = _deltaTime;
			deltaTime = _deltaTime * s_timeScale;
			unscaledTime += _deltaTime;
			realtimeSinceStartup += _deltaTime;
			time += deltaTime;
		}

		internal static void Reset()
		{
			s_timeScale = 1f;
			deltaTime = 0f;
			time = 0f;
			unscaledDeltaTime = 0f;
			unscaledTime = 0f;
			realtimeSinceStartup = 0f;
			frameCount = 0;
		}
	}
}
