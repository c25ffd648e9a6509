// Stand-in for the Pixel3D engine: the developer's debug view of the game state; it tracks the state and the sorter's removed edges, and draws nothing of the blank world.
using Microsoft.Xna.Framework.Graphics;
using Pixel3D.Animations;
using Pixel3D.Sorting;
using RCRU.Engine;

namespace Pixel3D
{
	public class StateDebugView
	{
		public RCRUGameState gameState;
		private int removedEdges;

		public void Update()
		{
			removedEdges = 0;
		}

		public void SortRemovedEdgeHandler(int from, int to)
		{
			removedEdges++;
		}

		public void Draw(SpriteBatch spriteBatch, SpriteFont smallFont, SpriteFont font, Texture2D whitePixel, Sprite crosshair, Camera camera, SortedDrawList sortedDrawList, UpdateContext updateContext)
		{
		}
	}
}
