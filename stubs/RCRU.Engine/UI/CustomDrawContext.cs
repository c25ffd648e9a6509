// Stand-in for the game engine's draw context: strings, aligned strings, rectangles and sprites through MonoGame's SpriteBatch, in display coordinates of the current camera.
using System.Collections.Generic;
using System.Text;
using Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Pixel3D;
using Pixel3D.Animations;
using Pixel3D.Sorting;
using RCRU.Engine.LocalData;

namespace RCRU.Engine
{
	public class CustomDrawContext
	{
		public enum Alignment
		{
			Left,
			Center,
			Right,
			Middle,
			MiddleLeft,
			MiddleCenter,
			MiddleRight,
			BoundsCenter,
		}

		private static readonly Dictionary<SpriteFont, HashSet<char>> FontCharacters = new Dictionary<SpriteFont, HashSet<char>>();
		private static readonly RasterizerState Scissor = new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true };

		public readonly Definitions definitions;
		public readonly LocalSettings localSettings;
		public readonly SpriteFont defaultFont;
		private readonly SpriteFont thinFontJP;
		private readonly Texture2D whitePixel;
		public readonly List<Rectangle> tutorialHighlights = new List<Rectangle>();
		public readonly StringBuilder output = new StringBuilder(), working = new StringBuilder();
		public bool debugDrawShadowReceivers, debugDrawShadowReceiverCulling;

		public CustomDrawContext(Definitions definitions, LocalSettings localSettings, AchievementStore achievementStore, SpriteBatch spriteBatch,
			Effect blinkableSpriteEffect, Effect shadowMaskEffect, FadeEffect fadeEffect, Effect doctorEffect, SpriteFont defaultFont, SpriteFont thinFontJP, Texture2D whitePixel)
		{
			this.definitions = definitions;
			this.localSettings = localSettings;
			SpriteBatch = spriteBatch;
			this.defaultFont = defaultFont;
			this.thinFontJP = thinFontJP;
			this.whitePixel = whitePixel;
		}

		public SpriteBatch SpriteBatch { get; private set; }
		public GraphicsDevice GraphicsDevice => SpriteBatch.GraphicsDevice;
		public Camera Camera { get; private set; }

		public void Begin(Camera camera, ShadowCasterList shadowCasterList = null)
		{
			Camera = camera;
			BeginBatch(null);
		}

		public void End()
		{
			SpriteBatch.End();
		}

		private void BeginBatch(RasterizerState rasterizerState)
		{
			SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, rasterizerState, null, Camera.ViewMatrix);
		}

		// Only what lies inside the rectangle (display coordinates) is drawn until EndScrollBox.
		public void BeginScrollBox(Rectangle displayRectangle)
		{
			SpriteBatch.End();
			Rectangle d = Camera.DisplayBounds;
			Rectangle content = new Rectangle(displayRectangle.X - d.X, displayRectangle.Y - d.Y, displayRectangle.Width, displayRectangle.Height);
			GraphicsDevice.ScissorRectangle = Camera.ContentToRender(content);
			BeginBatch(Scissor);
		}

		public void EndScrollBox()
		{
			SpriteBatch.End();
			BeginBatch(null);
		}

		// Characters the font cannot draw become its default character, or '?'.
		internal static string Printable(SpriteFont font, string text)
		{
			if (text == null || font.DefaultCharacter != null)
			{
				return text;
			}
			HashSet<char> characters;
			lock (FontCharacters)
			{
				if (!FontCharacters.TryGetValue(font, out characters))
				{
					FontCharacters.Add(font, characters = new HashSet<char>(font.Characters));
				}
			}
			StringBuilder result = null;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c != '\n' && c != '\r' && !characters.Contains(c))
				{
					result = result ?? new StringBuilder(text);
					result[i] = characters.Contains('?') ? '?' : ' ';
				}
			}
			return result == null ? text : result.ToString();
		}

		internal Vector2 MeasureString(SpriteFont font, string text)
		{
			return string.IsNullOrEmpty(text) ? Vector2.Zero : font.MeasureString(Printable(font, text));
		}

		public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float scale = 1f)
		{
			if (!string.IsNullOrEmpty(text))
			{
				SpriteBatch.DrawString(font, Printable(font, text), position, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
			}
		}

		public void DrawString(SpriteFont font, Language language, StringBuilder text, Vector2 position, Color color)
		{
			DrawString(language == Language.JaJp && thinFontJP != null ? thinFontJP : font, text.ToString(), position, color);
		}

		// Draws text inside a rectangle in display coordinates and gives back where it was drawn.
		public Vector2 DrawAlignedString(SpriteFont font, string text, Rectangle bounds, Alignment alignment, Color color, bool roundToPixel = true, float scale = 1f)
		{
			Vector2 size = MeasureString(font, text) * scale;
			Vector2 position = new Vector2(bounds.X, bounds.Y);
			switch (alignment)
			{
				case Alignment.Center:
				case Alignment.Middle:
				case Alignment.MiddleCenter:
				case Alignment.BoundsCenter:
					position.X += (bounds.Width - size.X) / 2;
					break;
				case Alignment.Right:
				case Alignment.MiddleRight:
					position.X += bounds.Width - size.X;
					break;
			}
			if (alignment >= Alignment.MiddleLeft)
			{
				position.Y += (bounds.Height - size.Y) / 2;
			}
			if (roundToPixel)
			{
				position = new Vector2((int)position.X, (int)position.Y);
			}
			DrawString(font, text, position, color, scale);
			return position;
		}

		public void DrawFilledRectangle(Vector2 position, Vector2 size, Color color, float layerDepth = 0f)
		{
			SpriteBatch.Draw(whitePixel, position, null, color, 0, Vector2.Zero, size, SpriteEffects.None, layerDepth);
		}

		public void DrawPixel(Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale)
		{
			SpriteBatch.Draw(whitePixel, position, null, color, rotation, origin, scale, SpriteEffects.None, 0);
		}

		public void DrawWorld(Sprite sprite, Position position, Color color, bool flipX)
		{
			Vector2 origin = flipX ? new Vector2(sprite.Width - sprite.origin.X, sprite.origin.Y) : sprite.DrawOrigin;
			SpriteBatch.Draw(sprite.texture, position.ToDisplay, sprite.sourceRectangle, color, 0, origin, 1, flipX ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0);
		}
	}
}
