// The game's server list (the lobby's Server List item): the servers of servers.txt, to add, edit or delete.
using System.Net;
using Common;
using Microsoft.Xna.Framework;
using Pixel3D;
using RCRU.Configuration;
using RCRU.Engine;
using RCRU.Engine.UI;
using RCRU.Screens.Modals;
using fwd.rollback;

namespace RCRU.Screens
{
	/// <summary>
	/// Lobby submenu listing the servers from LocalServerList. Its last entry is "Add server". Left
	/// or right marks a row, and selecting the marked row asks to delete it.
	/// </summary>
	class ServerListMenu : IDrawableGameMenuHost, ISubMenu
	{
		private readonly UIContext ui;
		private readonly GameMenu gameMenu;
		private readonly LobbyScreen parent;

		private LocalServerList servers;
		private ServerEntry toDelete;
		private ManageServerScreen managing;

		public ServerListMenu(UIContext ui, GameMenu gameMenu, LobbyScreen parent)
		{
			this.ui = ui;
			this.gameMenu = gameMenu;
			this.parent = parent;
			Load();
		}

		private void Load()
		{
			// A reload always clears the deletion mark, since the old entry objects are replaced.
			servers = LocalServerList.Load(ui.definitions, ui.localSettings.language, Symbols.Local, false);
			toDelete = null;
		}

		// The last entry of a writable list is "Add server".
		private bool IsAddEntry(int itemIndex) => itemIndex == servers.Count - 1;

		public bool IsActive => true;
		public Position Position => parent.Position;
		public int Width => parent.Width;
		public int Height => parent.Height;
		public bool DeferLayout => false;
		public bool IsCircular => false;
		public bool UseLeftRightNavigation => false;
		public bool UseLeftRightSelection => false;
		public bool UseDefaultPagingInput => true;
		public TransitionDirection? Transition => null;
		public bool HasBackground => false;
		public int ItemsPerPage => 10;

		public int GetCount(Definitions definitions) => servers.Count;

		public bool ShouldDrawCaret(int itemIndex) => true;

		public bool TryGetTitle(CustomDrawContext drawContext, out string title, out Color color)
		{
			title = drawContext.definitions.GetSingleStringUppercase(Symbols.ServerList, drawContext.localSettings.language);
			color = NESColors.ColumbiaBlue;
			return true;
		}

		public void Update(IReadOnlyContext context, Definitions definitions)
		{
			// ManageServerScreen saves servers.txt itself: read it again once it closes.
			if (managing != null && managing.IsExiting)
			{
				managing = null;
				Load();
			}

			// Drops the mark once its entry has left the list, for instance after the delete modal
			// removed it.
			if (toDelete != null && !servers.Contains(toDelete))
				toDelete = null;
		}

		public Position DrawItemAt(int itemIndex, ref Position itemPosition, Position offset, CustomDrawContext drawContext, bool blink)
		{
			var language = drawContext.localSettings.language;
			var entry = servers[itemIndex];
			var isAdd = IsAddEntry(itemIndex);
			// Rows step down 12 units from 183 at the top of the page. With pageStart 0, item 2
			// gives top = 183 - 24 = 159.
			int top = 183 + (gameMenu.pageStart - itemIndex) * 12;

			if (itemIndex % 2 == 0)
				drawContext.DrawFilledRectangle(new Vector2(-180, -top + 1), new Vector2(360, 12), LocalScreen.AlternateLine, 0f);

			var label = entry.friendlyName ?? drawContext.definitions.GetSingleString(Symbols.HasNoName, language);
			var drawnAt = drawContext.DrawAlignedString(drawContext.defaultFont, label, new Rectangle(-92, -top, 100, 12), CustomDrawContext.Alignment.Right, isAdd ? NESColors.Jasmine : NESColors.White, false);
			// The caret sits 5 units left of the label. A marked row moves it to x 150, beside the
			// delete icon at 158.
			var ret = new Position((int)drawnAt.X - 5, top - 15, 0);

			if (!isAdd)
			{
				drawContext.DrawAlignedString(drawContext.defaultFont, entry.host, new Rectangle(12, -top, 130, 12), CustomDrawContext.Alignment.Left, NESColors.Silver, false);
				parent.delete.CurrentFrame.Draw(drawContext, new Position(158, top + 1, 0), false, NESColors.Coquelicot);
				if (entry == toDelete)
					ret.X = 150;
			}

			// Advances by the same 12-unit row height used above.
			itemPosition.Y -= 12;
			return ret;
		}

		public bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			// Ignored while a manage screen is open, so only one can exist at a time.
			if (itemIndex < 0 || itemIndex >= servers.Count || managing != null)
				return false;

			var entry = servers[itemIndex];
			if (entry == toDelete)
			{
				var modalMenu = new DrawableGameMenu { host = new DeleteServerModal(parent, servers, entry, 150, 50) };
				modalMenu.playerIndex = (sbyte)playerIndex;
				var modalScreen = new ModalScreen(ui, parent.game, parent.localContext, modalMenu);
				modalScreen.Show(modalMenu, playerIndex: (sbyte)playerIndex);
				parent.ScreenManager.AddScreen(modalScreen);
			}
			else
			{
				// The add entry opens the manage screen with null, which creates a new server
				// rather than editing one.
				bool managingExisting = !IsAddEntry(itemIndex);
				if (managingExisting && !IPAddress.TryParse(entry.host, out _))
				{
					// ManageServerScreen edits numeric addresses only.
					audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
					return false;
				}
				managing = new ManageServerScreen(ui, parent.game, managingExisting ? entry : null);
				parent.ScreenManager.AddScreen(managing);
			}

			audioPlayer.PlayCueGlobal(CueName.NavSelectSound);
			// Returns false on both paths, so this item stays open after selection.
			return false;
		}

		public bool CancelItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			ExitToParentMenu(context, audioPlayer);
			return false;
		}

		public void ExitToParentMenu(IReadOnlyContext context, IAudioPlayer audioPlayer)
		{
			gameMenu.host = parent;
			gameMenu.Reset();
			parent.CallProvie();
			audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
		}

		public void CustomInput(IReadOnlyContext context, IAudioPlayer audioPlayer, ILocalizationProvider loc, PlayerInput input, int playerIndex)
		{
			// Left or right marks the server for deletion (or unmarks it); selecting a marked server asks to delete it.
			if (input.WentDownDirection(PlayerButton.Left) || input.WentDownDirection(PlayerButton.Right))
			{
				// The add entry cannot be marked, and the index is checked against the list first.
				if (gameMenu.itemIndex < servers.Count && !IsAddEntry(gameMenu.itemIndex))
				{
					var entry = servers[gameMenu.itemIndex];
					toDelete = toDelete == entry ? null : entry;
					audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
				}
			}
		}

		public bool OnPreviousItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer)
		{
			// Moving the selection clears the mark, so only the highlighted row can be the one
			// marked.
			toDelete = null;
			return true;
		}

		public bool OnNextItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer)
		{
			toDelete = null;
			return true;
		}

		public Rectangle? GetItemHitZone(Position start, int itemIndex) => null;
	}
}
