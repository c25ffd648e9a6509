// Stand-in for the game engine's UI: a menu that draws its host (window, title, each item, caret, page footer) and takes the mouse over the hosts' hit zones.
using System.Collections.Generic;
using Common;
using Microsoft.Xna.Framework;
using Pixel3D;

namespace RCRU.Engine.UI
{
	public class DrawableGameMenu : GameMenu
	{
		private const int SlideDistance = 360;

		public bool drawAllCarets;

		// drawing and the local mouse: not part of a game state peers compare
		[System.NonSerialized] private readonly List<KeyValuePair<int, Rectangle>> hitZones = new List<KeyValuePair<int, Rectangle>>();
		[System.NonSerialized] private Point mouse, lastMouse;
		[System.NonSerialized] private bool mouseKnown, lastMouseDown;
		[System.NonSerialized] private int ticks;

		public void Draw(CustomDrawContext drawContext, bool drawHost = true, bool drawMenu = true, bool drawFooter = true)
		{
			ticks++;
			hitZones.Clear();
			var h = host as IDrawableGameMenuHost;
			if (h == null || (playerIndex == -9 && !IsTransitioning))
			{
				return;
			}
			var font = drawContext.defaultFont;
			var offset = TransitionOffset();
			var origin = h.Position + offset;
			if (drawHost)
			{
				if (h.HasBackground)
				{
					WindowDrawer.Draw(drawContext, origin, h.Width, h.Height, false);
				}
				if (h.TryGetTitle(drawContext, out string title, out Color titleColor) && title != null)
				{
					var bounds = new Rectangle(origin.X + (h.HasBackground ? 0 : 15), -origin.Y + 2, h.HasBackground ? h.Width : h.Width - 15, font.LineSpacing);
					drawContext.DrawAlignedString(font, title, bounds, h.HasBackground ? CustomDrawContext.Alignment.Center : CustomDrawContext.Alignment.Left, titleColor);
				}
			}
			if (!drawMenu)
			{
				return;
			}
			int count = h.GetCount(drawContext.definitions);
			int perPage = h.ItemsPerPage;
			int first = count == 0 ? 0 : pageStart;
			int end = count == 0 ? 1 : (perPage > 0 ? System.Math.Min(count, pageStart + perPage) : count);
			var itemPosition = h.DeferLayout ? origin : new Position(origin.X + 15, origin.Y, 0);
			bool blink = (ticks / 20) % 2 == 0;
			for (int i = first; i < end; i++)
			{
				var start = itemPosition;
				var caretPosition = h.DrawItemAt(i, ref itemPosition, offset, drawContext, blink && i == itemIndex);
				if (count == 0)
				{
					continue;
				}
				var zone = h.GetItemHitZone(start, i);
				if (zone.HasValue)
				{
					hitZones.Add(new KeyValuePair<int, Rectangle>(i, zone.Value));
				}
				if (i == caretIndex && (drawAllCarets || playerIndex != -9) && h.ShouldDrawCaret(i))
				{
					DrawCaret(drawContext, caretPosition);
				}
			}
			if (drawFooter && perPage > 0 && count > perPage)
			{
				string page = (caretIndex / perPage + 1) + "/" + ((count + perPage - 1) / perPage);
				var bounds = new Rectangle(origin.X, -origin.Y + h.Height - font.LineSpacing - 2, h.Width - 6, font.LineSpacing);
				drawContext.DrawAlignedString(font, page, bounds, CustomDrawContext.Alignment.Right, NESColors.Silver);
			}
			mouse = drawContext.Camera.ScreenToWorldZero(GlobalInput.Input.MousePosition);
			if (!mouseKnown)
			{
				lastMouse = mouse;
				mouseKnown = true;
			}
		}

		// The caret sits left of the position an item gives back, on the line 15 above it.
		internal static void DrawCaret(CustomDrawContext drawContext, Position caretPosition)
		{
			var font = drawContext.defaultFont;
			var width = drawContext.MeasureString(font, ">").X;
			drawContext.DrawString(font, ">", new Vector2(caretPosition.X - width - 2, -(caretPosition.Y + 15)), NESColors.Jasmine);
		}

		private Position TransitionOffset()
		{
			if (!IsTransitioning)
			{
				return Position.Zero;
			}
			float distance = hiding ? 1 - TransitionRemaining : TransitionRemaining;
			int sign = (transitionDirection == TransitionDirection.RightToLeft) == hiding ? -1 : 1;
			return new Position((int)(sign * distance * SlideDistance), 0, 0);
		}

		// Pointing at an item's hit zone moves to it; a click selects it.
		protected override void HandleMouse(IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc)
		{
			bool down = GlobalInput.Input.IsLeftMouseDown;
			bool clicked = down && !lastMouseDown;
			lastMouseDown = down;
			bool moved = mouse != lastMouse;
			lastMouse = mouse;
			if (!mouseKnown || (!moved && !clicked))
			{
				return;
			}
			foreach (var zone in hitZones)
			{
				Rectangle r = zone.Value;
				if (mouse.X >= r.X && mouse.X < r.Right && mouse.Y >= r.Y && mouse.Y < r.Y + r.Height)
				{
					MoveTo(zone.Key, audioPlayer, true);
					if (clicked)
					{
						Select(context, definitions, audioPlayer, loc, playerIndex < 0 ? 0 : playerIndex);
					}
					return;
				}
			}
		}
	}
}
