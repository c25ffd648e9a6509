// Stand-in for the game engine's UI: the common host of the list menus (options, profiles, pause) - a window of "label  < value >" rows; left/right change a value, cancel goes back to the parent host.
using Common;
using Microsoft.Xna.Framework;
using Pixel3D;

namespace RCRU.Engine.UI
{
	public abstract class ListMenuHost : IDrawableGameMenuHost, ISubMenu
	{
		private const int RowHeight = 13, TitleHeight = 16;

		protected readonly GameMenu gameMenu;
		protected readonly IGameMenuHost parent;
		private readonly byte parentItemIndex;
		private readonly Position position;

		protected ListMenuHost(GameMenu gameMenu, IGameMenuHost parent, Position position, int width = 300, int height = 180)
		{
			this.gameMenu = gameMenu;
			this.parent = parent;
			this.position = position;
			parentItemIndex = gameMenu != null ? gameMenu.itemIndex : (byte)0;
			Width = width;
			Height = height;
		}

		public Position Position => position;
		public int Width { get; }
		public int Height { get; }
		public int ItemsPerPage => (Height - TitleHeight - 14) / RowHeight;
		public bool IsCircular => true;
		public bool UseLeftRightNavigation => false;
		public bool UseLeftRightSelection => false;
		public bool UseDefaultPagingInput => true;
		public bool DeferLayout => false;
		public bool HasBackground => true;
		public TransitionDirection? Transition => null;
		public bool IsActive => true;

		protected abstract string TitleSymbol { get; }

		public abstract int GetCount(Definitions definitions);

		protected abstract string GetLabel(int itemIndex, Definitions definitions, Language language);

		// The value shown (between arrows) right of the label; null for none.
		protected virtual string GetValue(int itemIndex, Definitions definitions, Language language) => null;

		protected virtual bool IsEnabled(int itemIndex) => true;

		// Whether left and right change the item's value (shown between arrows).
		protected virtual bool IsAdjustable(int itemIndex) => true;

		// Left (-1) or right (+1) on an item.
		protected virtual void ChangeValue(IReadOnlyContext context, int itemIndex, int direction, IAudioPlayer audioPlayer)
		{
		}

		protected static string Text(Definitions definitions, string symbol, Language language) => definitions.GetSingleString(symbol, language);

		protected static string OnOff(Definitions definitions, bool on, Language language) => Text(definitions, on ? "On" : "Off", language);

		public virtual bool ShouldDrawCaret(int itemIndex) => true;

		public virtual bool TryGetTitle(CustomDrawContext drawContext, out string title, out Color color)
		{
			title = drawContext.definitions.GetSingleStringUppercase(TitleSymbol, drawContext.localSettings.language);
			color = NESColors.ColumbiaBlue;
			return title != null;
		}

		public virtual void Update(IReadOnlyContext context, Definitions definitions)
		{
		}

		public virtual Position DrawItemAt(int itemIndex, ref Position itemPosition, Position offset, CustomDrawContext drawContext, bool blink)
		{
			var font = drawContext.defaultFont;
			Language language = drawContext.localSettings.language;
			int y = itemPosition.Y - TitleHeight;
			var label = new Position(itemPosition.X, y, 0);
			drawContext.DrawString(font, GetLabel(itemIndex, drawContext.definitions, language), label.ToDisplay, IsEnabled(itemIndex) ? NESColors.White : NESColors.Silver);
			string value = GetValue(itemIndex, drawContext.definitions, language);
			if (value != null)
			{
				var bounds = new Rectangle(itemPosition.X - 15, -y, Width - 10, font.LineSpacing);
				drawContext.DrawAlignedString(font, IsAdjustable(itemIndex) ? "< " + value + " >" : value, bounds, CustomDrawContext.Alignment.Right, NESColors.Jasmine);
			}
			itemPosition.Y -= RowHeight;
			return new Position(label.X, y - 15, 0);
		}

		public Rectangle? GetItemHitZone(Position start, int itemIndex)
		{
			return new Rectangle(start.X - 4, start.Y - TitleHeight - RowHeight + 1, Width - 20, RowHeight);
		}

		public virtual bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			return false;
		}

		public virtual bool CancelItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			ExitToParentMenu(context, audioPlayer);
			return false;
		}

		public virtual void CustomInput(IReadOnlyContext context, IAudioPlayer audioPlayer, ILocalizationProvider loc, PlayerInput input, int playerIndex)
		{
			int direction = input.WentDownDirection(PlayerButton.Left) ? -1 : input.WentDownDirection(PlayerButton.Right) ? 1 : 0;
			if (direction != 0 && gameMenu.host == this && IsAdjustable(gameMenu.itemIndex) && GetValue(gameMenu.itemIndex, context.Definitions, context.Language) != null)
			{
				ChangeValue(context, gameMenu.itemIndex, direction, audioPlayer);
				audioPlayer?.PlayCueGlobal(CueName.NavPositiveSound);
			}
		}

		public bool OnPreviousItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer) => CanMove;

		public bool OnNextItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer) => CanMove;

		protected virtual bool CanMove => true;

		// Back to the host this one was opened from, on the item that opened it.
		public virtual void ExitToParentMenu(IReadOnlyContext context, IAudioPlayer audioPlayer)
		{
			if (parent != null && gameMenu.host == this)
			{
				OpenHost(parent);
				gameMenu.itemIndex = gameMenu.caretIndex = parentItemIndex;
				audioPlayer?.PlayCueGlobal(CueName.NavNegativeSound);
			}
		}

		protected void OpenHost(IGameMenuHost host)
		{
			gameMenu.host = host;
			gameMenu.Reset();
		}
	}
}
