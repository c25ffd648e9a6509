// Stand-in for the Pixel3D engine: the sprite effect that fades or tints what SpriteBatch draws (by a palette's white and a colour).
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Pixel3D
{
	public class FadeEffect
	{
		// Fade levels 0 (none) to 4 (black).
		private const int FadeLevels = 5;

		private readonly TintEffect tint;
		public readonly Palette[] palettes = new Palette[FadeLevels];
		public readonly Palette red = new Palette(new[] { Color.Black, Color.White });
		public readonly Palette darkred = new Palette(new[] { Color.Black, new Color(160, 160, 160) });

		public FadeEffect(GraphicsDevice graphicsDevice, ContentManager content)
		{
			tint = new TintEffect(graphicsDevice);
			for (int i = 0; i < FadeLevels; i++)
			{
				float brightness = 1f - i / (float)(FadeLevels - 1);
				palettes[i] = new Palette(new[] { Color.Black, new Color(brightness, brightness, brightness) });
			}
		}

		public Effect effect => tint;

		public void SetupForFadeLevel(int fadeLevel)
		{
			SetCustomPalette(palettes[Math.Max(0, Math.Min(FadeLevels - 1, fadeLevel))], Color.White);
		}

		public void SetCustomPalette(Palette palette, Color color)
		{
			Vector3 white = palette != null ? palette.white.ToVector3() : Vector3.One;
			tint.DiffuseColor = white * color.ToVector3();
		}

		// SpriteBatch's own projection for the viewport in use, with a tint.
		private class TintEffect : BasicEffect
		{
			public TintEffect(GraphicsDevice graphicsDevice) : base(graphicsDevice)
			{
				TextureEnabled = true;
				VertexColorEnabled = true;
			}

			protected override void OnApply()
			{
				Viewport viewport = GraphicsDevice.Viewport;
				Projection = Camera.CreateSpriteBatchProjectMatrix(viewport.Width, viewport.Height);
				base.OnApply();
			}
		}
	}
}
