// Stand-in for the RCRU engine: a piece of scenery in a level.
using Pixel3D;

namespace RCRU.Engine.Levels
{
	public class Shim
	{
		public const int DAY_ID = 1, NIGHT_ID = 2;

		public int tag;
		public Position Position;
	}
}
