// Stand-in for the game engine's random numbers: a xorshift128 generator.
namespace RCRU.Engine
{
	public class XorShift
	{
		private uint x = 123456789, y = 362436069, z = 521288629, w = 88675123;

		public int Next()
		{
			uint t = x ^ (x << 11);
			x = y;
			y = z;
			z = w;
			w = w ^ (w >> 19) ^ t ^ (t >> 8);
			return (int)(w >> 1);
		}
	}
}
