// Stand-in for the Pixel3D engine: an integer box in world-zero space (Y up), as animations cache it.
using Microsoft.Xna.Framework;

namespace Pixel3D
{
	public struct Bounds
	{
		public int startX, endX, startY, endY;

		public Bounds(int startX, int endX, int startY, int endY)
		{
			this.startX = startX;
			this.endX = endX;
			this.startY = startY;
			this.endY = endY;
		}

		public int Width => endX - startX;
		public int Height => endY - startY;

		public static Bounds operator +(Bounds b, Point offset) => new Bounds(b.startX + offset.X, b.endX + offset.X, b.startY + offset.Y, b.endY + offset.Y);

		public Rectangle AsXNARectangle() => new Rectangle(startX, startY, Width, Height);
	}
}
