// Stand-in for Unity's Random, written from this project's calls.
using System;

namespace UnityEngine
{
	// Unity's global random numbers, drawn from one System.Random.
	public static class Random
	{
		private static readonly System.Random generator = new System.Random();

		// A float in [min, max], both ends included.
		public static float Range(float minInclusive, float maxInclusive)
			=> minInclusive + (maxInclusive - minInclusive) * value;

		// An int in [min, max): the top is left out.
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive == maxExclusive) return minInclusive;
			if (maxExclusive > minInclusive) return generator.Next(minInclusive, maxExclusive);
			// Reversed bounds: the range (max, min] is drawn.
			return minInclusive - generator.Next(0, minInclusive - maxExclusive);
		}

		// A float in [0, 1], both ends included.
		public static float value => (float)(generator.Next(0, 16777217) / 16777216.0);

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 p;
				do { p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); } while (p.sqrMagnitude > 1f);
				return p;
			}
		}

		// A uniformly distributed rotation (from three uniform numbers, Shoemake's method).
		public static Quaternion rotation
		{
			get
			{
				double u1 = generator.NextDouble(), u2 = generator.NextDouble() * 2.0 * Math.PI, u3 = generator.NextDouble() * 2.0 * Math.PI;
				double a = Math.Sqrt(1.0 - u1), b = Math.Sqrt(u1);
				return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
			}
		}
	}
}
