// Stand-in for the Pixel3D engine: writes lines of debug text on screen with its own SpriteBatch.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pixel3D
{
	public class DisplayText
	{
		private readonly SpriteBatch spriteBatch;
		private readonly SpriteFont font;
		private readonly Color color;
		private Vector2 position;

		public DisplayText(GraphicsDevice graphicsDevice, SpriteFont font, Color color)
		{
			spriteBatch = new SpriteBatch(graphicsDevice);
			this.font = font;
			this.color = color;
		}

		public void Begin(Vector2 position)
		{
			this.position = position;
			spriteBatch.Begin();
		}

		public void WriteLine(string text)
		{
			text = text ?? string.Empty;
			spriteBatch.DrawString(font, text, position, color);
			position.Y += font.MeasureString(text + " ").Y;
		}

		public void End()
		{
			spriteBatch.End();
		}
	}
}
