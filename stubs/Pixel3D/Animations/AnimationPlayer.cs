// Stand-in for the Pixel3D engine: plays an animation tick by tick (frame, tick within it), looping or ending.
namespace Pixel3D.Animations
{
	public struct AnimationPlayer
	{
		public Animation animation;
		public int frame;
		public int tick;

		public AnimationPlayer(Animation animation)
		{
			this.animation = animation;
			frame = 0;
			tick = 0;
		}

		private bool HasFrames => animation != null && animation.FrameCount > 0;

		public AnimationFrame CurrentFrame => HasFrames ? animation.Frames[System.Math.Min(System.Math.Max(frame, 0), animation.FrameCount - 1)] : AnimationFrame.Blank;

		public bool OnLastFrame => HasFrames && frame >= animation.FrameCount - 1;

		public bool Done => !HasFrames || (!animation.isLooped && OnLastFrame && tick >= CurrentFrame.delay);

		public void Tick()
		{
			if (!HasFrames)
			{
				return;
			}
			tick++;
			if (tick >= CurrentFrame.delay)
			{
				if (!OnLastFrame)
				{
					frame++;
					tick = 0;
				}
				else if (animation.isLooped)
				{
					frame = 0;
					tick = 0;
				}
				else
				{
					tick = CurrentFrame.delay;
				}
			}
		}

		// The cue of a frame plays on the tick the frame starts.
		public string CueThisTick() => HasFrames && tick == 0 ? CurrentFrame.cue : null;

		public void SetWithoutRestart(Animation newAnimation)
		{
			if (!ReferenceEquals(animation, newAnimation))
			{
				animation = newAnimation;
				frame = 0;
				tick = 0;
			}
		}
	}
}
