// Stand-in for the Pixel3D engine: a colour palette, loaded from an image whose pixels are its colours; white is its lightest colour.
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pixel3D
{
	public class Palette
	{
		public readonly Color[] colors;
		public readonly Color white;

		internal Palette(Color[] colors)
		{
			this.colors = colors;
			white = colors.OrderBy(c => c.R + c.G + c.B).LastOrDefault();
		}

		public static Palette Load(GraphicsDevice graphicsDevice, string path)
		{
			string fullPath = Path.IsPathRooted(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", path);
			using (Texture2D texture = Texture2D.FromFile(graphicsDevice, fullPath))
			{
				var colors = new Color[texture.Width * texture.Height];
				texture.GetData(colors);
				return new Palette(colors.Distinct().ToArray());
			}
		}
	}
}
