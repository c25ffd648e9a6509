// Stand-in for the Pixel3D engine: one frame of an animation (layers of cels, a delay in ticks, a sound cue, attachment points), drawn with SpriteBatch.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RCRU.Engine;

namespace Pixel3D.Animations
{
	public class AnimationFrame
	{
		internal static readonly AnimationFrame Blank = new AnimationFrame(new Cel(default(Sprite)), 1);

		public readonly List<Cel> layers = new List<Cel>();
		public int delay;
		public string cue;
		public readonly TagLookup<Position> incomingAttachments = new TagLookup<Position>();

		public AnimationFrame(Cel cel, int delay)
		{
			layers.Add(cel);
			this.delay = delay;
		}

		public void Draw(CustomDrawContext context, Position position, bool flipX = false)
		{
			Draw(context, position, flipX, Color.White);
		}

		// Draws each layer whose sprite resolves at the position (display coordinates of the context's camera); blank art draws nothing.
		public void Draw(CustomDrawContext context, Position position, bool flipX, Color color)
		{
			foreach (Cel cel in layers)
			{
				if (cel.spriteRef.ResolveBestEffort(out Sprite sprite))
				{
					Vector2 origin = flipX ? new Vector2(sprite.Width - sprite.origin.X, sprite.origin.Y) : sprite.DrawOrigin;
					context.SpriteBatch.Draw(sprite.texture, position.ToDisplay, sprite.sourceRectangle, color, 0, origin, 1,
						flipX ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0);
				}
			}
		}
	}
}
