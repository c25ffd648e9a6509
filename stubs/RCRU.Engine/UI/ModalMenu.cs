// Stand-in for the game engine's UI: a yes/no modal menu - a centred window with a title, a message and Yes (item 0) / No (item 1).
using Common;
using Microsoft.Xna.Framework;
using Pixel3D;

namespace RCRU.Engine.UI
{
	public abstract class ModalMenu : IDrawableGameMenuHost
	{
		private TransitionDirection? transition;

		protected ModalMenu(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }
		public int Height { get; }
		public Position Position => new Position(-Width / 2, 112 + Height / 2, 0);
		public int ItemsPerPage => 0;
		public bool IsCircular => true;
		public bool UseLeftRightNavigation => true;
		public bool UseLeftRightSelection => false;
		public bool UseDefaultPagingInput => false;
		public bool DeferLayout => false;
		public bool HasBackground => true;
		public TransitionDirection? Transition => transition;

		public virtual string TitleTags => null;
		public virtual string MessageTags => null;

		public int GetCount(Definitions definitions) => 2;

		public bool ShouldDrawCaret(int itemIndex) => true;

		public virtual string GetMessageText(Definitions definitions, Language language) => definitions.GetSingleString(MessageTags, language);

		public bool TryGetTitle(CustomDrawContext drawContext, out string title, out Color color)
		{
			title = TitleTags == null ? null : drawContext.definitions.GetSingleString(TitleTags, drawContext.localSettings.language);
			color = NESColors.ColumbiaBlue;
			return title != null;
		}

		public virtual void Update(IReadOnlyContext context, Definitions definitions)
		{
		}

		// Item 0 also draws the message; items sit side by side on the bottom line, and the caret goes left of each.
		public virtual Position DrawItemAt(int itemIndex, ref Position itemPosition, Position offset, CustomDrawContext drawContext, bool blink)
		{
			var font = drawContext.defaultFont;
			Language language = drawContext.localSettings.language;
			int left = itemPosition.X - 15, top = itemPosition.Y;
			if (itemIndex == 0 && MessageTags != null)
			{
				var messageBounds = new Rectangle(left, -top + (TitleTags != null ? 15 : 9), Width, font.LineSpacing);
				drawContext.DrawAlignedString(font, GetMessageText(drawContext.definitions, language), messageBounds, CustomDrawContext.Alignment.Center, NESColors.White);
			}
			string text = drawContext.definitions.GetSingleString(itemIndex == 0 ? Symbols.Yes : Symbols.No, language);
			var bounds = new Rectangle(left + itemIndex * Width / 2, -top + Height - font.LineSpacing - 5, Width / 2, font.LineSpacing);
			Vector2 at = drawContext.DrawAlignedString(font, text, bounds, CustomDrawContext.Alignment.Center, NESColors.White);
			return new Position((int)at.X, -(int)at.Y - 15, 0);
		}

		public Rectangle? GetItemHitZone(Position start, int itemIndex)
		{
			return new Rectangle(start.X - 15 + itemIndex * Width / 2, start.Y - Height, Width / 2, 18);
		}

		public bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			transition = itemIndex == 0 ? OnConfirm(context) : OnCancel(context);
			return true;
		}

		public bool CancelItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			transition = OnCancel(context);
			audioPlayer?.PlayCueGlobal(CueName.NavNegativeSound);
			return false;
		}

		public void CustomInput(IReadOnlyContext context, IAudioPlayer audioPlayer, ILocalizationProvider loc, PlayerInput input, int playerIndex)
		{
		}

		public bool OnPreviousItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer) => true;

		public bool OnNextItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer) => true;

		public virtual TransitionDirection OnConfirm(IReadOnlyContext context) => TransitionDirection.None;

		public virtual TransitionDirection OnCancel(IReadOnlyContext context) => TransitionDirection.None;
	}
}
