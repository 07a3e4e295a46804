// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;

namespace UnityEngine
{
	/// <summary>
	/// The stand-in's clock, driven by StandIn.Step: every frame adds its delta time (times timeScale to
	/// the scaled clock).
	/// Fixed steps happen at 0, fixedDeltaTime, 2*fixedDeltaTime, ... of scaled time, as many in a frame
	/// as the frame's time has reached; inside FixedUpdate time and deltaTime are the fixed ones.
	/// </summary>
	public static class Time
	{
		static double s_FrameTime;
		static double s_FixedTime;
		static double s_NextFixed;
		static bool s_InFixed;
		static float s_DeltaTime;
		static float s_TimeScale = 1f;
		static float s_FixedDeltaTime = 0.02f;
		internal static int s_FrameCount;
		internal static int s_FixedStepCount;

		/// <summary>Current scaled time (the fixed time inside a fixed step).</summary>
		internal static double s_Time { get { return s_InFixed ? s_FixedTime : s_FrameTime; } }

		public static float time { get { return (float)s_Time; } }
		public static float deltaTime { get { return s_InFixed ? s_FixedDeltaTime : s_DeltaTime; } }
		public static float fixedTime { get { return (float)s_FixedTime; } }
		public static int frameCount { get { return s_FrameCount; } }

		public static float timeScale
		{
			get { return s_TimeScale; }
			set
			{
				if (value < 0f || float.IsNaN(value)) throw new ArgumentException("Time.timeScale can't be negative.");
				s_TimeScale = value;
			}
		}

		public static float fixedDeltaTime
		{
			get { return s_FixedDeltaTime; }
			set { s_FixedDeltaTime = Math.Max(0.0001f, value); }
		}

		internal static void BeginFrame(float dt)
		{
			s_FrameCount++;
			s_DeltaTime = dt * s_TimeScale;
			s_FrameTime += s_DeltaTime;
		}

		internal static bool NextFixedStepDue()
		{
			return s_NextFixed <= s_FrameTime + 1e-9;
		}

		internal static void BeginFixedStep()
		{
			s_FixedTime = s_NextFixed;
			s_NextFixed += s_FixedDeltaTime;
			s_FixedStepCount++;
			s_InFixed = true;
		}

		internal static void EndFixedStep() { s_InFixed = false; }

		internal static void Reset()
		{
			s_FrameTime = 0;
			s_FixedTime = 0;
			s_NextFixed = 0;
			s_InFixed = false;
			s_DeltaTime = 0f;
			s_TimeScale = 1f;
			s_FixedDeltaTime = 0.02f;
			s_FrameCount = 0;
			s_FixedStepCount = 0;
		}
	}
}
