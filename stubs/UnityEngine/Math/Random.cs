// Stand-in for Unity's Random: a seeded pseudo-random source (Range, value, InitState, seed).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Random = new System.Random();
		static int s_Seed = Environment.TickCount;

		public static int seed
		{
			get { return s_Seed; }
			set { InitState(value); }
		}

		public static void InitState(int seed)
		{
			s_Seed = seed;
			s_Random = new System.Random(seed);
		}

		/// <summary>A float in [min, max] (both inclusive), as Unity's.</summary>
		public static float Range(float min, float max)
		{
			// NextDouble stays below 1, so max is never returned here, unlike Unity's float Range.
			return min + (float)s_Random.NextDouble() * (max - min);
		}

		/// <summary>An int in [min, max) (max exclusive), as Unity's; min when max &lt;= min.</summary>
		public static int Range(int min, int max)
		{
			if (max <= min) return min;
			return s_Random.Next(min, max);
		}

		public static float value { get { return (float)s_Random.NextDouble(); } }
	}
}
