// Stand-in for the game engine's UI: the box drawn behind menus and windows.
using Microsoft.Xna.Framework;
using Pixel3D;

namespace RCRU.Engine.UI
{
	public static class WindowDrawer
	{
		// position: the top-left corner (world-zero, Y up).
		public static void Draw(CustomDrawContext drawContext, Position position, int width, int height, bool blur)
		{
			Vector2 p = position.ToDisplay;
			drawContext.DrawFilledRectangle(p, new Vector2(width, height), Color.Black * (blur ? 0.9f : 0.8f));
			drawContext.DrawFilledRectangle(p, new Vector2(width, 1), Color.White);
			drawContext.DrawFilledRectangle(p + new Vector2(0, height - 1), new Vector2(width, 1), Color.White);
			drawContext.DrawFilledRectangle(p, new Vector2(1, height), Color.White);
			drawContext.DrawFilledRectangle(p + new Vector2(width - 1, 0), new Vector2(1, height), Color.White);
		}
	}
}
