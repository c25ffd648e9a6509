// Stand-in for the Pixel3D engine: a camera mapping world space to a content rectangle of a render target (root window or part of a parent camera).
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pixel3D
{
	public class Camera
	{
		// Height of the HUD bars above and below the game view, in content pixels.
		private const int TopBarHeight = 31, BottomBarHeight = 25;

		// Content: the camera's picture in unzoomed pixels; each is renderZoom pixels of the render target.
		private int renderZoom = 1;
		private Viewport viewport;

		public Point ContentSize { get; private set; }
		public Point RenderSize { get; private set; }
		public Vector2 ContentTargetProportional = new Vector2(0.5f, 0.5f);
		public Position WorldTarget;

		public int RenderContentZoom => renderZoom;
		public Viewport Viewport => viewport;
		public bool IsViewportValid => viewport.Width > 0 && viewport.Height > 0;

		public Point ContentTargetInPixels => new Point((int)(ContentTargetProportional.X * ContentSize.X), (int)(ContentTargetProportional.Y * ContentSize.Y));

		// The display coordinates (X right, Y down) that the top-left of the content shows.
		private Point DisplayOrigin
		{
			get
			{
				Point target = ContentTargetInPixels;
				return new Point(WorldTarget.X - target.X, -(WorldTarget.Y + WorldTarget.Z) - target.Y);
			}
		}

		public Rectangle DisplayBounds
		{
			get
			{
				Point o = DisplayOrigin;
				return new Rectangle(o.X, o.Y, ContentSize.X, ContentSize.Y);
			}
		}

		public Rectangle TopBarDisplayBounds
		{
			get
			{
				Rectangle d = DisplayBounds;
				return new Rectangle(d.X, d.Y, d.Width, Math.Min(TopBarHeight, d.Height));
			}
		}

		public Rectangle BottomBarDisplayBounds
		{
			get
			{
				Rectangle d = DisplayBounds;
				int height = Math.Min(BottomBarHeight, d.Height);
				return new Rectangle(d.X, d.Bottom - height, d.Width, height);
			}
		}

		// World-zero rectangles have Y up: Y is the bottom edge.
		public Rectangle WorldZeroBounds
		{
			get
			{
				Rectangle d = DisplayBounds;
				return new Rectangle(d.X, -d.Bottom, d.Width, d.Height);
			}
		}

		public Position WorldZeroCenterRoundedUp
		{
			get
			{
				Rectangle w = WorldZeroBounds;
				return new Position(w.X + (w.Width + 1) / 2, w.Y + (w.Height + 1) / 2, 0);
			}
		}

		public Matrix ViewMatrix
		{
			get
			{
				Point o = DisplayOrigin;
				return Matrix.CreateTranslation(-o.X, -o.Y, 0) * Matrix.CreateScale(renderZoom, renderZoom, 1);
			}
		}

		public void SetRootWindow(int width, int height, int zoom)
		{
			renderZoom = Math.Max(1, zoom);
			RenderSize = new Point(width, height);
			ContentSize = new Point(width / renderZoom, height / renderZoom);
			viewport = new Viewport(0, 0, width, height);
		}

		public void SetFromParent(Camera parent, bool ownRenderTarget)
		{
			SetFromParent(parent, new Rectangle(0, 0, parent.ContentSize.X, parent.ContentSize.Y), 1, ownRenderTarget);
		}

		// contentRectangle is in the parent's content pixels; zoom enlarges this camera's pixels further.
		public void SetFromParent(Camera parent, Rectangle contentRectangle, int zoom, bool ownRenderTarget)
		{
			zoom = Math.Max(1, zoom);
			ContentSize = new Point(Math.Max(0, contentRectangle.Width / zoom), Math.Max(0, contentRectangle.Height / zoom));
			if (ownRenderTarget)
			{
				renderZoom = zoom;
				RenderSize = new Point(ContentSize.X * zoom, ContentSize.Y * zoom);
				viewport = new Viewport(0, 0, RenderSize.X, RenderSize.Y);
			}
			else
			{
				renderZoom = parent.renderZoom * zoom;
				RenderSize = parent.RenderSize;
				viewport = new Viewport(parent.viewport.X + contentRectangle.X * parent.renderZoom, parent.viewport.Y + contentRectangle.Y * parent.renderZoom,
					ContentSize.X * renderZoom, ContentSize.Y * renderZoom);
			}
		}

		public Rectangle WorldZeroToContent(Rectangle worldZero)
		{
			Point o = DisplayOrigin;
			return new Rectangle(worldZero.X - o.X, -(worldZero.Y + worldZero.Height) - o.Y, worldZero.Width, worldZero.Height);
		}

		public Rectangle ContentToView(Rectangle content)
		{
			return new Rectangle(content.X * renderZoom, content.Y * renderZoom, content.Width * renderZoom, content.Height * renderZoom);
		}

		public Rectangle ContentToRender(Rectangle content)
		{
			Rectangle view = ContentToView(content);
			view.Offset(viewport.X, viewport.Y);
			return view;
		}

		// A window pixel (for a root camera) to the world-zero point under it.
		public Point ScreenToWorldZero(Point screen)
		{
			Point o = DisplayOrigin;
			int contentX = FloorDiv(screen.X - viewport.X, renderZoom), contentY = FloorDiv(screen.Y - viewport.Y, renderZoom);
			return new Point(contentX + o.X, -(contentY + o.Y));
		}

		private static int FloorDiv(int a, int b) => (int)Math.Floor(a / (double)b);

		public static Matrix CreateSpriteBatchProjectMatrix(int width, int height)
		{
			return Matrix.CreateOrthographicOffCenter(0, width, height, 0, 0, -1);
		}
	}
}
