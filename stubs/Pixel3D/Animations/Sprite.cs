// Stand-in for the Pixel3D engine: a sprite (texture, source rectangle, origin), a reference to one, and a cel (one layer of a frame).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pixel3D.Animations
{
	public struct Sprite
	{
		public Texture2D texture;
		public Rectangle sourceRectangle;
		public Point origin;

		public Sprite(Texture2D texture) : this(texture, texture.Bounds, Point.Zero)
		{
		}

		public Sprite(Texture2D texture, Rectangle sourceRectangle, Point origin)
		{
			this.texture = texture;
			this.sourceRectangle = sourceRectangle;
			this.origin = origin;
		}

		public int Width => sourceRectangle.Width;
		public int Height => sourceRectangle.Height;
		public Vector2 DrawOrigin => new Vector2(origin.X, origin.Y);
	}

	// Refers to a sprite; a blank reference (no texture: the art is not shipped) resolves to nothing.
	public struct SpriteRef
	{
		private readonly Sprite sprite;

		public SpriteRef(Sprite sprite)
		{
			this.sprite = sprite;
		}

		public bool ResolveBestEffort(out Sprite result)
		{
			result = sprite;
			return sprite.texture != null;
		}

		public Sprite ResolveRequire()
		{
			if (sprite.texture == null)
			{
				throw new InvalidOperationException("Sprite has no texture");
			}
			return sprite;
		}
	}

	public class Cel
	{
		public SpriteRef spriteRef;

		public Cel(Sprite sprite)
		{
			spriteRef = new SpriteRef(sprite);
		}
	}

	public class ShadowLayer
	{
		public SpriteRef shadowSpriteRef;
	}

	// The shadow drawn under a character: blank layers.
	public class ShadowSet
	{
		public readonly List<ShadowLayer> shadowLayers = new List<ShadowLayer> { new ShadowLayer() };
	}
}
