// Stand-in for the Pixel3D engine: a whole-pixel world position (X right, Y up, Z depth) and its conversions.
using Microsoft.Xna.Framework;

namespace Pixel3D
{
	public struct Position
	{
		public int X, Y, Z;

		public static readonly Position Zero = new Position(0, 0, 0);

		public Position(int x, int y, int z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Position(int x, int y) : this(x, y, 0)
		{
		}

		public Vector2 ToDisplay => new Vector2(X, -(Y + Z));

		public Point ToWorldZero => new Point(X, Y + Z);

		public static Position operator +(Position a, Position b) => new Position(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static Position operator -(Position a, Position b) => new Position(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static bool operator ==(Position a, Position b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator !=(Position a, Position b) => !(a == b);

		public override bool Equals(object obj) => obj is Position p && p == this;
		public override int GetHashCode() => (X * 397 ^ Y) * 397 ^ Z;
		public override string ToString() => X + "," + Y + "," + Z;
	}

	public static class PointExtensions
	{
		public static Position AsPosition(this Point p) => new Position(p.X, p.Y, 0);

		public static Vector2 AsVector2(this Point p) => new Vector2(p.X, p.Y);

		// A world-zero rectangle has Y up: its top edge is Y + Height.
		public static int WorldTop(this Rectangle r) => r.Y + r.Height;
	}
}
