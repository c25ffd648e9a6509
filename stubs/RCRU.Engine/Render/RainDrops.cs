// Stand-in for the game engine's rain: keeps its art and sound and the ticks it has fallen for; the drops are blank art, so nothing is registered to draw.
using Microsoft.Xna.Framework;
using Pixel3D;
using Pixel3D.Animations;
using Pixel3D.Sorting;
using RCRU.Engine.Audio;

namespace RCRU.Engine
{
	public class RainDrops
	{
		private readonly AnimationSet effects;
		private readonly SafeSoundEffect sound;
		private int ticks;

		public RainDrops(AnimationSet effects, SafeSoundEffect sound)
		{
			this.effects = effects;
			this.sound = sound;
		}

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
