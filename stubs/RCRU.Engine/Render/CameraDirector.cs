// Stand-in for the game engine's camera director: points the game camera at the followed player (or all players), kept inside the level's camera bounds.
using Microsoft.Xna.Framework;
using Pixel3D;
using RCRU.Engine.Actors;

namespace RCRU.Engine
{
	public class CameraDirector
	{
		public Camera camera;

		public void Update(RCRUGameState state, int firstAssignedPlayerIndex)
		{
			if (camera == null || state == null)
			{
				return;
			}
			Rectangle bounds = state.currentLevel != null ? state.currentLevel.cameraBounds : camera.WorldZeroBounds;
			Point focus = bounds.Center;
			Character followed = firstAssignedPlayerIndex >= 0 ? state.GetPlayerIncludeInactive(firstAssignedPlayerIndex) : null;
			if (followed != null)
			{
				focus = followed.position.ToWorldZero;
			}
			else
			{
				int count = 0, x = 0, y = 0;
				foreach (Character player in state.GetAllPlayers(true))
				{
					Point p = player.position.ToWorldZero;
					x += p.X;
					y += p.Y;
					count++;
				}
				if (count > 0)
				{
					focus = new Point(x / count, y / count);
				}
			}

			// The view reaches ContentTarget pixels left of and above the target; keep it inside the bounds where it fits.
			Point size = camera.ContentSize, target = camera.ContentTargetInPixels;
			int targetX = Clamp(focus.X, bounds.Left + target.X, bounds.Right - (size.X - target.X));
			int targetY = Clamp(focus.Y, bounds.Y + (size.Y - target.Y), bounds.Y + bounds.Height - target.Y);
			camera.WorldTarget = new Position(targetX, targetY, 0);
		}

		private static int Clamp(int value, int min, int max)
		{
			return min > max ? (min + max) / 2 : System.Math.Max(min, System.Math.Min(max, value));
		}
	}
}
