// Stand-in for Unity's Time: frame time from the real clock (deltaTime is the real time since the last frame, capped
// at maximumDeltaTime as Unity caps it), scaled by timeScale; fixed steps of fixedDeltaTime; frameCount;
// realtimeSinceStartup.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		static double s_ClockOffset;
		static double s_LastFrame = -1;
		static float s_Time, s_UnscaledTime, s_DeltaTime, s_UnscaledDeltaTime, s_LevelLoadTime;
		static int s_FrameCount;
		static float s_TimeScale = 1f;

		internal static double Clock { get { return s_Clock.Elapsed.TotalSeconds - s_ClockOffset; } }

		static float s_FixedTime;
		static bool s_InFixedStep;

		public static float time { get { return s_InFixedStep ? s_FixedTime : s_Time; } }
		public static float deltaTime { get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
		public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }
		public static float realtimeSinceStartup { get { return (float)Clock; } }
		public static int frameCount { get { return s_FrameCount; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		internal static void BeginFrame()
		{
			double now = Clock;
			double delta = s_LastFrame < 0 ? 0.02 : now - s_LastFrame;
			if (delta > maximumDeltaTime) delta = maximumDeltaTime;
			if (delta < 0) delta = 0;
			s_LastFrame = now;
			s_UnscaledDeltaTime = (float)delta;
			s_DeltaTime = (float)delta * s_TimeScale;
			s_Time += s_DeltaTime;
			s_UnscaledTime += s_UnscaledDeltaTime;
			s_FrameCount++;
		}

		/// <summary>Runs the fixed steps (FixedUpdate) that bring fixed time up to the frame's time, as Unity does
		/// before Update: fixedDeltaTime apart, each with Time.time and deltaTime of the step.</summary>
		internal static void RunFixedSteps(System.Action step)
		{
			if (fixedDeltaTime <= 0f) return;
			for (int guard = 0; guard < 1000 && s_FixedTime + fixedDeltaTime <= s_Time; guard++)
			{
				s_FixedTime += fixedDeltaTime;
				s_InFixedStep = true;
				try { step(); }
				finally { s_InFixedStep = false; }
			}
		}

		internal static void LevelLoaded() { s_LevelLoadTime = s_Time; }

		internal static void Reset()
		{
			s_ClockOffset = s_Clock.Elapsed.TotalSeconds;
			s_LastFrame = -1;
			s_Time = s_UnscaledTime = s_DeltaTime = s_UnscaledDeltaTime = s_LevelLoadTime = s_FixedTime = 0f;
			s_InFixedStep = false;
			s_FrameCount = 0;
			s_TimeScale = 1f;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 1f / 3f;
		}
	}
}
