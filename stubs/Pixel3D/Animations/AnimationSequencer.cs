// Stand-in for the Pixel3D engine: plays a queue of animations one after another, calling each one's action when it ends.
using System;
using System.Collections.Generic;
using RCRU.Engine;

namespace Pixel3D.Animations
{
	public class AnimationSequencer
	{
		private AnimationPlayer player;
		private Action onDone;
		private readonly Queue<(Animation animation, Action onDone)> queue = new Queue<(Animation, Action)>();

		public AnimationSequencer(AnimationPlayer player)
		{
			this.player = player;
		}

		public AnimationFrame CurrentFrame => player.CurrentFrame;

		public bool Done => player.Done && queue.Count == 0;

		public void Clear()
		{
			queue.Clear();
			onDone = null;
		}

		public void SetWithoutRestart(Animation animation, Action onDone, bool clearQueue)
		{
			if (clearQueue)
			{
				queue.Clear();
			}
			player.SetWithoutRestart(animation);
			this.onDone = onDone;
		}

		public void AddWithoutRestart(Animation animation, Action onDone)
		{
			queue.Enqueue((animation, onDone));
		}

		public void Tick(IAudioPlayer audioPlayer)
		{
			string cue = player.CueThisTick();
			if (!string.IsNullOrWhiteSpace(cue) && audioPlayer != null)
			{
				audioPlayer.PlayCueGlobal(cue);
			}
			player.Tick();
			if (player.Done)
			{
				Action done = onDone;
				onDone = null;
				done?.Invoke();
				if (player.Done && queue.Count > 0)
				{
					var next = queue.Dequeue();
					player = new AnimationPlayer(next.animation);
					onDone = next.onDone;
				}
			}
		}
	}
}
