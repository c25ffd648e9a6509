// Stand-in for the game engine's UI: a yes/no modal menu.
using Common;
using Pixel3D;

namespace RCRU.Engine.UI
{
	public abstract class ModalMenu
	{
		protected ModalMenu(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }
		public int Height { get; }

		public virtual string TitleTags => null;
		public virtual string MessageTags => null;

		public virtual string GetMessageText(Definitions definitions, Language language) => definitions.GetSingleString(MessageTags, language);

		public virtual void Update(IReadOnlyContext context, Definitions definitions)
		{
		}

		public virtual Position DrawItemAt(int itemIndex, ref Position itemPosition, Position offset, CustomDrawContext drawContext, bool blink)
		{
			return itemPosition;
		}

		public virtual TransitionDirection OnConfirm(IReadOnlyContext context) => default;
		public virtual TransitionDirection OnCancel(IReadOnlyContext context) => default;
	}
}
