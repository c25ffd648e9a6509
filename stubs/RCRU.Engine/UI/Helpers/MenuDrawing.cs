// Stand-in for the game engine's UI helpers: a line of text that scrolls when it is wider than its menu, money on the HUD, a character card's stats.
using System;
using Common;
using Microsoft.Xna.Framework;
using Pixel3D;
using RCRU.Engine.Actors;
using RCRU.Engine.Controllers;

namespace RCRU.Engine.UI.Helpers
{
	public static class MenuDrawing
	{
		// Too long a line is cut to the menu's width; on the menu's current item it scrolls through (when scroll is set).
		public static void DrawScrollingLine(this IGameMenuHost host, DrawableGameMenu menu, CustomDrawContext drawContext, Position itemPosition, Position drawPosition, int itemIndex, string text, Color color, bool scroll = true)
		{
			var font = drawContext.defaultFont;
			var drawable = host as IDrawableGameMenuHost;
			int width = drawable != null ? drawable.Position.X + drawable.Width - drawPosition.X - 4 : 200;
			string shown = text ?? string.Empty;
			if (drawContext.MeasureString(font, shown).X > width)
			{
				int start = scroll && menu != null && menu.itemIndex == itemIndex ? Environment.TickCount / 200 % shown.Length : 0;
				shown = (shown + "   " + shown).Substring(start);
				int length = shown.Length;
				while (length > 0 && drawContext.MeasureString(font, shown.Substring(0, length)).X > width)
				{
					length--;
				}
				shown = shown.Substring(0, length);
			}
			drawContext.DrawString(font, shown, drawPosition.ToDisplay, color);
		}
	}

	public static class MoneyDrawer
	{
		public static void DrawHud(CustomDrawContext drawContext, Position position, int money)
		{
			string text = "$" + (money / 100) + "." + (money % 100).ToString("00");
			drawContext.DrawString(drawContext.defaultFont, text, position.ToDisplay, NESColors.White);
		}
	}

	public static class CardDrawer
	{
		public static void DrawCardStats(CustomDrawContext drawContext, Position cardPosition, Character player, Position caption, Position baseValue)
		{
			var font = drawContext.defaultFont;
			var controller = player.controller as PlayerController;
			drawContext.DrawString(font, player.Name, caption.ToDisplay, NESColors.Jasmine);
			var line = new Position(caption.X, caption.Y - font.LineSpacing - 2, 0);
			drawContext.DrawString(font, "STA " + player.stamina, line.ToDisplay, NESColors.White);
			line.Y -= font.LineSpacing;
			drawContext.DrawString(font, "LV " + (controller != null ? controller.Level : 1), line.ToDisplay, NESColors.White);
		}
	}
}
