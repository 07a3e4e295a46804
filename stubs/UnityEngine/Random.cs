// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;

namespace UnityEngine
{
	/// <summary>
	/// The engine's shared random numbers. InitState(seed) makes the sequence repeatable; state saves
	/// and restores the position in the sequence. Until InitState is called the seed is taken from the clock.
	/// </summary>
	public static class Random
	{
		/// <summary>A saved position in the random sequence: the seed and how many numbers were drawn since.</summary>
		[Serializable]
		public struct State
		{
			[SerializeField] int s0;
			[SerializeField] long s1;

			internal State(int seed, long drawn)
			{
				s0 = seed;
				s1 = drawn;
			}

			internal int Seed { get { return s0; } }
			internal long Drawn { get { return s1; } }
		}

		static System.Random generator;
		static int currentSeed;
		static long drawn;

		// Every number comes from one draw of a double in [0, 1), so a state is replayed by counting draws.
		static double Next()
		{
			if (generator == null) Seed(Environment.TickCount);
			drawn++;
			return generator.NextDouble();
		}

		static void Seed(int seed)
		{
			currentSeed = seed;
			generator = new System.Random(seed);
			drawn = 0;
		}

		/// <summary>Starts the sequence given by the seed.</summary>
		public static void InitState(int seed) { Seed(seed); }

		public static State state
		{
			get
			{
				if (generator == null) Seed(Environment.TickCount);
				return new State(currentSeed, drawn);
			}
			set
			{
				Seed(value.Seed);
				for (long i = 0; i < value.Drawn; i++) generator.NextDouble();
				drawn = value.Drawn;
			}
		}

		/// <summary>Forgets the seed and the sequence (the host's reset between runs).</summary>
		internal static void ResetStandIn()
		{
			generator = null;
			currentSeed = 0;
			drawn = 0;
		}

		/// <summary>A number in [0, 1].</summary>
		public static float value { get { return (float)Next(); } }

		/// <summary>A number between min and max, both included.</summary>
		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * (float)Next();
		}

		/// <summary>A whole number from min up to max, max excluded; min when they are equal.</summary>
		public static int Range(int minInclusive, int maxExclusive)
		{
			double r = Next();
			if (maxExclusive == minInclusive) return minInclusive;
			long span = (long)maxExclusive - minInclusive;
			long offset = (long)Math.Floor(r * Math.Abs(span));
			return span > 0 ? (int)(minInclusive + offset) : (int)(minInclusive - offset);
		}

		/// <summary>A point inside or on the sphere of radius 1, evenly spread.</summary>
		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 dir = onUnitSphere;
				return dir * (float)Math.Pow(Next(), 1.0 / 3.0);
			}
		}

		/// <summary>A point on the sphere of radius 1, evenly spread.</summary>
		public static Vector3 onUnitSphere
		{
			get
			{
				double z = 2.0 * Next() - 1.0;
				double phi = 2.0 * Math.PI * Next();
				double r = Math.Sqrt(Math.Max(0.0, 1.0 - z * z));
				return new Vector3((float)(r * Math.Cos(phi)), (float)(r * Math.Sin(phi)), (float)z);
			}
		}

		/// <summary>A point inside or on the circle of radius 1, evenly spread.</summary>
		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = 2.0 * Math.PI * Next();
				double radius = Math.Sqrt(Next());
				return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
			}
		}

		/// <summary>A rotation picked evenly from all rotations.</summary>
		public static Quaternion rotation
		{
			get
			{
				double u1 = Next(), u2 = Next(), u3 = Next();
				double a = Math.Sqrt(1.0 - u1), b = Math.Sqrt(u1);
				return new Quaternion(
					(float)(a * Math.Sin(2.0 * Math.PI * u2)),
					(float)(a * Math.Cos(2.0 * Math.PI * u2)),
					(float)(b * Math.Sin(2.0 * Math.PI * u3)),
					(float)(b * Math.Cos(2.0 * Math.PI * u3)));
			}
		}
	}
}
