// Stand-in for the game engine's snow: keeps the ticks it has fallen for; the flakes are blank art, so nothing is registered to draw.
using Microsoft.Xna.Framework;
using Pixel3D;
using Pixel3D.Sorting;

namespace RCRU.Engine
{
	public class SnowFlakes
	{
		private int ticks;

		public void Reset()
		{
			ticks = 0;
		}

		public void Update(RCRUGameState state, WorldPhysics physics, XorShift random)
		{
			ticks++;
		}

		public void RegisterToDraw(SortedDrawList sortedDrawList, Definitions definitions, Camera camera, Rectangle cameraBounds)
		{
		}
	}
}
