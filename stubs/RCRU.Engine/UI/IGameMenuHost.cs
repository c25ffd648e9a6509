// Stand-in for the game engine's UI: what a menu asks of its host (items, navigation, drawing), and the small interfaces screens test hosts for.
using Microsoft.Xna.Framework;
using Pixel3D;

namespace RCRU.Engine.UI
{
	public enum TransitionDirection
	{
		None,
		LeftToRight,
		RightToLeft,
	}

	// A host gives a GameMenu its items; the menu moves between them and hands select, cancel and other input back.
	public interface IGameMenuHost
	{
		int ItemsPerPage { get; }
		bool IsCircular { get; }
		bool UseLeftRightNavigation { get; }
		bool UseLeftRightSelection { get; }
		bool UseDefaultPagingInput { get; }
		int GetCount(Definitions definitions);
		void Update(IReadOnlyContext context, Definitions definitions);
		bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex);
		bool CancelItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex);
		void CustomInput(IReadOnlyContext context, IAudioPlayer audioPlayer, ILocalizationProvider loc, PlayerInput input, int playerIndex);
		bool OnPreviousItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer);
		bool OnNextItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer);
	}

	// Positions are world-zero (Y up); DrawItemAt gives back where the caret goes, hit zones are world-zero rectangles (Y is the bottom edge).
	public interface IDrawableGameMenuHost : IGameMenuHost
	{
		Position Position { get; }
		int Width { get; }
		int Height { get; }
		bool DeferLayout { get; }
		bool HasBackground { get; }
		TransitionDirection? Transition { get; }
		bool ShouldDrawCaret(int itemIndex);
		bool TryGetTitle(CustomDrawContext drawContext, out string title, out Color color);
		Position DrawItemAt(int itemIndex, ref Position itemPosition, Position offset, CustomDrawContext drawContext, bool blink);
		Rectangle? GetItemHitZone(Position start, int itemIndex);
	}

	public interface ISubMenu
	{
		bool IsActive { get; }
		void ExitToParentMenu(IReadOnlyContext context, IAudioPlayer audioPlayer);
	}

	public interface IAmModal
	{
	}

	public interface IResetToDefaults
	{
		bool IsWaitingToReset { get; set; }
		void ResetToDefaults(IReadOnlyContext context);
	}

	// IsDirty: the player asked to leave with changes not yet kept.
	public interface IAbandonChanges
	{
		bool IsDirty { get; }
		void AbandonChanges();
		void PreserveChanges();
	}
}
