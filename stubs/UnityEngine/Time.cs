// Stand-in for Unity's Time: a frame clock of 1/60 s a frame. time and deltaTime are scaled by timeScale;
// the unscaled values and realtimeSinceStartup are not. Inside FixedUpdate, time and deltaTime are the fixed ones.
namespace UnityEngine
{
	public static class Time
	{
		internal const float FrameDuration = 1f / 60f;

		internal static int s_frameCount;
		internal static double s_time;
		internal static double s_unscaledTime;
		internal static double s_fixedTime;
		internal static float s_deltaTime;
		internal static float s_unscaledDeltaTime;
		internal static float s_timeScale = 1f;
		internal static float s_fixedDeltaTime = 0.02f;
		internal static bool s_inFixedStep;

		public static int frameCount { get { return s_frameCount; } }
		public static float time { get { return (float)(s_inFixedStep ? s_fixedTime : s_time); } }
		public static float deltaTime { get { return s_inFixedStep ? s_fixedDeltaTime : s_deltaTime; } }
		public static float unscaledTime { get { return (float)s_unscaledTime; } }
		public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
		/// <summary>
		/// Unlike Unity, where this is real elapsed time, this stub returns the unscaled frame
		/// clock, which advances exactly 1/60 s per stepped frame.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)s_unscaledTime; } }

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		public static float fixedDeltaTime
		{
			get { return s_fixedDeltaTime; }
			set { s_fixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
		}

		internal static void BeginFrame()
		{
			s_frameCount++;
			s_unscaledDeltaTime = FrameDuration;
			s_unscaledTime += FrameDuration;
			s_deltaTime = FrameDuration * s_timeScale;
			s_time += s_deltaTime;
		}

		internal static void Reset()
		{
			s_frameCount = 0;
			s_time = 0.0;
			s_unscaledTime = 0.0;
			s_fixedTime = 0.0;
			s_deltaTime = 0f;
			s_unscaledDeltaTime = 0f;
			s_timeScale = 1f;
			s_fixedDeltaTime = 0.02f;
			s_inFixedStep = false;
		}
	}
}
