// Stand-in for the Pixel3D engine: an animation, a list of frames that loops or plays once.
using System.Collections.Generic;

namespace Pixel3D.Animations
{
	public class Animation
	{
		// Blank art: four frames of half a second each, so a blank animation that plays once ends after two seconds at 60 ticks a second.
		private const int BlankFrames = 4, BlankFrameDelay = 30;

		public readonly List<AnimationFrame> Frames = new List<AnimationFrame>();
		public bool isLooped;
		public Bounds cachedBounds;

		public Animation(bool isLooped)
		{
			this.isLooped = isLooped;
		}

		public int FrameCount => Frames.Count;

		internal static Animation CreateBlank()
		{
			var animation = new Animation(false) { cachedBounds = new Bounds(-8, 8, 0, 16) };
			for (int i = 0; i < BlankFrames; i++)
			{
				animation.Frames.Add(new AnimationFrame(new Cel(default(Sprite)), BlankFrameDelay));
			}
			return animation;
		}
	}
}
