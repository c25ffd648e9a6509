// Stand-in for the game engine's ambient sounds: gathers each frame's potential sources near the camera (nothing is heard).
using System.Collections.Generic;
using Pixel3D;

namespace RCRU.Engine.Audio
{
	public class AmbientSoundManager
	{
		private RCRUGameState gameState;
		private readonly List<object> pending = new List<object>();

		public AmbientSoundManager(RCRUGameState gameState)
		{
			this.gameState = gameState;
		}

		public void InvalidateGameState(RCRUGameState gameState)
		{
			this.gameState = gameState;
			pending.Clear();
		}

		public void AddPotentialAmbientSoundSourceToPending(object source, Camera camera, int playerBits)
		{
			if (source != null)
			{
				pending.Add(source);
			}
		}

		public void Update(Camera camera, int playerBits, bool reverb)
		{
			pending.Clear();
		}
	}
}
