// Stand-in for the Pixel3D engine: clamping and range mapping on numbers.
using System;

namespace Pixel3D
{
	public static class MathExtensions
	{
		public static int Clamp(this int value, int min, int max)
		{
			return Math.Min(Math.Max(value, min), max);
		}

		public static float Clamp(this float value)
		{
			return Math.Min(Math.Max(value, 0f), 1f);
		}

		// Where the value stands between from and to: 0 at from, 1 at to.
		public static float MapFrom(this float value, float from, float to)
		{
			return (value - from) / (to - from);
		}
	}
}
