/*
 * Shows server lists from several sources as one scrolling menu and starts joining the game the
 * player picks. The constructor stores each source's list under its localized name. GetCount and
 * GetServerOrHeader walk that dictionary in the same order to flatten it into rows: a header for
 * each source, a placeholder row when a source is empty, then one row per server. Update refreshes
 * the sources every frame, moves the selection off header and placeholder rows, and polls a
 * direct-IP connection started by SelectItemAt until it connects or 900 Update calls pass. Steam
 * or Galaxy lobby joins leave the screen at once instead of being polled.
 */
using System;
using System.Collections.Generic;
using Common;

using Engine = RCRU.Engine;
using RCRU.Engine.UI;

using RCRU.Configuration;

using Microsoft.Xna.Framework;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Position = Pixel3D.Position;

namespace RCRU.Screens
{
	class JoinInternetGameMenu : IDrawableGameMenuHost
	{
		private readonly UIContext ui;
		private readonly GameMenu gameMenu;
		private readonly LobbyScreen parent;

        /// <summary>
        /// Server being joined. A timeout or exception uses it to name the host in the failure
        /// message, and it is cleared once the attempt ends.
        /// </summary>
        private ServerEntry connectingToServer;

		/// <summary>
		/// Counted in Update calls, because frameCounter advances once per Update rather than by
		/// clock time.
		/// </summary>
		const int ConnectionTimeoutTicks = 900;
        int frameCounter;

		readonly Engine.XorShift random = new Engine.XorShift();
		/// <summary>
		/// Value of frameCounter when a direct connection began, or -1 when none is pending. Update
		/// polls only while it is not -1.
		/// </summary>
		int connectionStartedAt = -1;

		readonly IServerListSource[] listSources;
		/// <summary>
		/// Keyed by localized source name. Every row index is derived from the current counts of
		/// these lists.
		/// </summary>
		readonly Dictionary<string, List<ServerEntry>> serverLists;
		readonly byte[] joiningPlayerData;

		public JoinInternetGameMenu(UIContext ui, GameMenu gameMenu, LobbyScreen parent, IServerListSource[] listSources, byte[] joiningPlayerData)
		{
			this.ui = ui;
			serverLists = new Dictionary<string, List<ServerEntry>>();
			foreach (var source in listSources)
			{
				// Sources must produce distinct localized names, because Dictionary.Add throws on
				// a duplicate key.
				var sourceName = ui.definitions.GetSingleString(source.Symbol, ui.localSettings.language);
				var serverList = source.InitializeServerList(ui.definitions, ui.localSettings.language);
				serverLists.Add(sourceName, serverList);
			}

			this.gameMenu = gameMenu;
			// When any source exists, row 0 is the first source's header, so the selection starts
			// on row 1: that source's first server or its empty placeholder.
			this.gameMenu.itemIndex = 1;
			this.gameMenu.caretIndex = 1;
			this.parent = parent;
			this.listSources = listSources;
			this.joiningPlayerData = joiningPlayerData;
		}

		public bool TryGetTitle(Engine.CustomDrawContext drawContext, out string title, out Color color)
		{
			var language = drawContext.localSettings.language;
			title = drawContext.definitions.GetSingleStringUppercase(Engine.Symbols.ServerList, language);
			color = NESColors.ColumbiaBlue;
			return true;
		}

		public void Update(Engine.IReadOnlyContext context, Engine.Definitions definitions)
		{
			// Sources are refreshed before the rows are counted, so the count and the row lookups
			// below see the same lists.
			foreach (var source in listSources)
				source.UpdateServerList(definitions, context.Language);

			bool invalidSelection = false;
			var total = GetCount(definitions);

			// Only the row under itemIndex is tested. An itemIndex at or past the total never
			// matches, so it is left unchanged.
			for (var i = 0; i < total; i++)
			{
				if (gameMenu != null && gameMenu.itemIndex == i)
				{
					var title = GetServerOrHeader(i, out var entry, out var empty);
					// Both branches come down to entry == null, so a header or an empty
					// placeholder under the selection marks it invalid.
					if ((title != null && entry == null) || entry == null)
					{
						invalidSelection = true;
						break;
					}
				}
			}

			if (invalidSelection)
			{
				// Moves the selection and caret to the first row that holds a server. If no source
				// has servers, nothing is found and the selection stays where it was.
				for (var i = 0; i < total; i++)
				{
					GetServerOrHeader(i, out var entry, out var empty);
					if (entry != null)
					{
						gameMenu.itemIndex = (byte)i;
						gameMenu.caretIndex = (byte)i;
						break;
					}
				}
			}

			// When the row just above the selection is a header that has scrolled off the page,
			// the page moves back one row so the header stays visible above its first server. For
			// example, selection 1 with pageStart 1 sets pageStart to 0.
			if (gameMenu != null && gameMenu.itemIndex > 0)
			{
				var title = GetServerOrHeader(gameMenu.itemIndex - 1, out var entry, out var empty);
				if (title != null && entry == null)
				{
					if (gameMenu.pageStart > gameMenu.itemIndex - 1)
					{
						gameMenu.pageStart--;
					}
				}
			}

			if (connectionStartedAt > -1)
			{
				if (ui.hud.game.IsNetworkGame && ui.hud.game.network.IsApplicationConnected)
				{
					connectionStartedAt = -1;
					connectingToServer = null;
					parent.ExitScreen();
				}
				else if (TimeElapsed(connectionStartedAt, ConnectionTimeoutTicks))
				{
					// The message is shown before connectingToServer is cleared, because the
					// message reads that entry's host.
					FailedToConnectMessage(definitions, context.Language, connectingToServer);
					connectionStartedAt = -1;
					connectingToServer = null;
					if (ui.hud.game.network != null)
					{
						string timeoutReason = definitions.GetSingleString(Engine.Symbols.ConnectingTimeout, context.Language);
						ui.hud.game.network.Disconnect(timeoutReason);
						// Discovery is restarted so the server lists keep refreshing after the
						// failed attempt.
						ui.hud.game.network.StartDiscovery();
					}
				}
			}

			// This is the only place frameCounter advances, so TimeElapsed counts Update calls.
			frameCounter++;
		}

		public bool TimeElapsed(int startedAtTick, int durationTicks)
		{
			// -1 marks that no connection is pending, so a cleared start never reports a timeout.
			if (startedAtTick == -1) return false;
			return frameCounter >= startedAtTick + durationTicks;
		}

		/// <summary>
		/// Must match the row layout walked by GetServerOrHeader: one header per source, one extra
		/// placeholder row when that source is empty, and one row per server. Sources with 0 and 3
		/// servers give 2 + 4 = 6 rows. The definitions argument is not read.
		/// </summary>
		public int GetCount(Engine.Definitions definitions)
		{
			int ret = 0;
			foreach (var source in serverLists)
			{
				if (source.Value.Count == 0)
				{
					ret += 2;
				}
				else
				{
					ret += 1;
				}

				foreach (var entry in source.Value)
					ret++;
			}
			return ret;
		}

		public bool ShouldDrawCaret(int itemIndex)
		{
			return true;
		}

		/// <summary>
		/// Maps a flat row index to its row, walking the dictionary in the same order as GetCount.
		/// A header returns the source name with a null entry. A placeholder, or an index past the
		/// end, returns null with a null entry. A server returns its friendlyName with the entry
		/// and empty set to false. Example: source A with 0 servers and source B with 2 give row 0
		/// A's header, row 1 the placeholder, row 2 B's header, and rows 3 and 4 servers.
		/// </summary>
		public string GetServerOrHeader(int itemIndex, out ServerEntry entry, out bool empty)
		{
			int i = 0;
			foreach (var source in serverLists)
			{
				int count = source.Value.Count;
				if (itemIndex == i)
				{
					entry = null;
					empty = true;
					return source.Key;
				}
				i++;

				if (count == 0)
				{
					if (itemIndex == i)
					{
						entry = null;
						empty = true;
						return null;
					}
					i++;
				}

				for (var j = 0; j < source.Value.Count; j++)
				{
					var e = source.Value[j];
					if (itemIndex == i)
					{
						entry = e;
						empty = false;
						// friendlyName can be null, so callers test entry rather than the returned
						// text to recognize a server row.
						return entry.friendlyName;
					}
					i++;
				}
			}

			entry = null;
			empty = true;
			return null;
		}

		/// <summary>
		/// Rows are 12 units tall and placed relative to the page start. With pageStart 0, row 2
		/// gets top 159 and is drawn at y -159. Server rows draw the name right-aligned in a
		/// 100-wide box at x -92 and the host left-aligned from x 12. Other rows draw the header
		/// text, or the no-games message, in the same name box.
		/// </summary>
		public Position DrawItemAt(int itemIndex, ref Position itemPosition, Position offset, Engine.CustomDrawContext drawContext, bool blink)
		{
			var language = drawContext.localSettings.language;
			Position ret = itemPosition;
			string title = GetServerOrHeader(itemIndex, out var entry, out bool empty);
			bool isTitle = title != null && entry == null;

			int sidePadding = -150, top = (183 + gameMenu.pageStart * 12) - itemIndex * 12;

			ret.X = sidePadding;
			ret.Y = top;

			// Stays int.MinValue unless the entry has a non-blank host. In that case it becomes
			// the host's measured width and sets the width of the host box.
			int hostWidth = int.MinValue;
			if (entry != null && !string.IsNullOrWhiteSpace(entry.host))
			{
				var hostWidthFloat = drawContext.defaultFont.MeasureString(entry.host).X;
				if (hostWidthFloat > hostWidth)
				{
					hostWidth = (int)hostWidthFloat;
				}
			}

			if (isTitle)
			{
				// Header rows get a full-width shaded bar behind them.
				drawContext.DrawFilledRectangle(new Vector2(-180, -top + 1), new Vector2(360, 12), LocalScreen.AlternateLine, 0f);
			}

			Color color = entry != null ? NESColors.White : NESColors.Jasmine;
			if (entry != null)
			{
				string label = entry.friendlyName ?? drawContext.definitions.GetSingleString(Engine.Symbols.HasNoName, language);
				var rect = new Rectangle(sidePadding + 58, -top, 100, 12);
				var actualDrawnAt = drawContext.DrawAlignedString(drawContext.defaultFont, label, rect, Engine.CustomDrawContext.Alignment.Right, color, false);

				ret.X = (int)actualDrawnAt.X - 5;

				var hostRect = new Rectangle(sidePadding + 162, -top, hostWidth, 12);
				drawContext.DrawAlignedString(drawContext.defaultFont, entry.host, hostRect, Engine.CustomDrawContext.Alignment.Left, NESColors.Silver, false);
			}
			else
			{
				var rect = new Rectangle(sidePadding + 58, -top, 100, 12);
				var msg = isTitle == false ? drawContext.definitions.GetSingleString(Engine.Symbols.NoGamesFound, language) : title;
				var actualDrawnAt = drawContext.DrawAlignedString(drawContext.defaultFont, msg, rect, Engine.CustomDrawContext.Alignment.Right, isTitle == false ? NESColors.Silver : color, false);
				ret.X = (int)actualDrawnAt.X - 5;
			}

			// The returned X is 9 minus the width of the row's text, which counts as 0 for the
			// placeholder. The returned Y sits 15 units above the row's top.
			int titleAdjust = title == null ? 0 : (int)drawContext.defaultFont.MeasureString(title).X;
			ret.X = -titleAdjust + 9;
			ret.Y -= 15;
			return ret;
		}

		/// <summary>
		/// Returns false without doing anything when local settings are unavailable or the row
		/// holds no server. Otherwise it shows the connecting message, remembers the entry and
		/// returns true, even if the attempt then fails. Failures are reported as dialogue lines.
		/// </summary>
		public bool SelectItemAt(int itemIndex, Engine.IReadOnlyContext context, Engine.Definitions definitions, Engine.IAudioPlayer audioPlayer, Engine.ILocalizationProvider loc, int playerIndex)
		{
			if (!context.TryGetLocalSettings(out var localSettings))
				return false;

			string title = GetServerOrHeader(itemIndex, out var entry, out bool empty);
			if (entry == null)
				return false;

			ConnectingMessage(definitions, localSettings.language);
            connectingToServer = entry;

			try
			{
				var game = ui.hud.game;
				if (game.CanStartOrJoinNetworkGame)
				{
					// In lobby mode only SteamGalaxyServerEntry rows are joined. Any other entry
					// gets only the connecting message.
					if (LobbyScreen.UseSteamOrGalaxyLobbies)
					{
                        var steamGalaxyEntry = entry as SteamGalaxyServerEntry;
						if (steamGalaxyEntry != null)
							StartConnectionToSteamOrGalaxyGame(game, steamGalaxyEntry.lobbyInfo, localSettings.language);
					}
					else
					{
						// A null endpoint skips the connection attempt.
						var endpoint = game.ResolveEndpoint(entry);
						if (endpoint != null)
							StartConnectionToInternetGame(game, endpoint);
					}
				}
				else
				{
					// When network play cannot start, the failure message uses the LAN label as
					// its reason.
					FailedToConnectMessage(game.definitions, localSettings.language, game.definitions.GetSingleString(Engine.Symbols.LAN, localSettings.language));
				}
			}
			catch (Exception ex)
			{
				Engine.Log.Current.ErrorException(ex.Message, ex);
				FailedToConnectMessage(definitions, localSettings.language, connectingToServer);
                connectingToServer = null;
			}

			return true;
		}

		/// <summary>
		/// Refuses a full lobby (4 players) or a version mismatch before stopping discovery, so
		/// discovery keeps running when nothing is joined. If a join call throws, the error is
		/// logged and reported and the screen stays open. A join call that returns normally exits
		/// the parent screen at once, without timeout polling.
		/// </summary>
		void StartConnectionToSteamOrGalaxyGame(RCRUGame game, SteamGalaxyLobbyInfo lobbyInfo, Common.Language language)
		{
			if (lobbyInfo.discoveryData.PlayerCount == 4)
			{
				var message = game.definitions.GetSingleString(Engine.Symbols.GameIsFull, language);
				PrintMessage(message);
				return;
			}

			if (lobbyInfo.wrongVersion)
			{
				var message = game.definitions.GetSingleString(Engine.Symbols.GameVersionMismatch, language);
				PrintMessage(message);
				return;
			}

			game.network.StopDiscovery();

            if (lobbyInfo.steam)
            {
                try
                {
					game.Steam_JoinLobby(new Steamworks.CSteamID(lobbyInfo.id), Engine.SteamIntegration.PlayerName, joiningPlayerData);
				}
				catch (Exception ex)
				{
					Engine.Log.Current.Error("Could not connect to join Steam lobby", ex);
					var serviceName = game.definitions.GetSingleString(Engine.Symbols.Steam, language);
					FailedToConnectMessage(game.definitions, parent.uiContext.localSettings.language, serviceName);
					return;
				}
			}
            else
            {
                try
                 {
					game.Galaxy_JoinLobby(new Galaxy.Api.GalaxyID(lobbyInfo.id), Engine.GalaxyIntegration.PlayerName, joiningPlayerData);
				}
				catch (Exception ex)
				{
					Engine.Log.Current.Error("Could not connect to join Galaxy lobby", ex);
					var serviceName = game.definitions.GetSingleString(Engine.Symbols.GalaxyServiceName, language);
					FailedToConnectMessage(game.definitions, parent.uiContext.localSettings.language, serviceName);
					return;
				}
			}

			parent.ExitScreen();
		}

		void StartConnectionToInternetGame(RCRUGame game, System.Net.IPEndPoint endpoint)
		{
			// Set before Connect so Update starts polling for a connection or a timeout. It is
			// reset to -1 when Connect returns false, so no timeout message follows the immediate
			// failure message.
			connectionStartedAt = frameCounter;
			if (!game.Connect(ui.localSettings.playerName, joiningPlayerData, endpoint))
			{
				var serverAddress = endpoint.ToString();
				FailedToConnectMessage(game.definitions, parent.uiContext.localSettings.language, serverAddress);
				connectionStartedAt = -1;
			}
		}

		/// <summary>
		/// The localized ConnectingFailure text takes the reason as its {0} argument.
		/// </summary>
		void FailedToConnectMessage(Engine.Definitions definitions, Language language, string localizedReason)
		{
			var rawMsg = definitions.GetSingleString(Engine.Symbols.ConnectingFailure, language);
			string line = string.Format(rawMsg, localizedReason);
			PrintMessage(line);
		}

		void FailedToConnectMessage(Engine.Definitions definitions, Language language, ServerEntry server)
		{
			// A null server prints nothing.
			if (server == null) return;
			var rawMsg = definitions.GetSingleString(Engine.Symbols.ConnectingFailure, language);
			string line = string.Format(rawMsg, server.host);
			PrintMessage(line);
		}

		void PrintMessage(string line)
		{
            // Clearing first keeps only the newest message on screen, and the line is marked to
            // expire.
            if (parent == null || parent.dialogueManager == null)
                return;

			var dm = parent.dialogueManager;
            dm.Clear();
			dm.Add(new Engine.Dialogue()
			{
				actor = null,
				addPeriod = false,
				addQuotes = false,
				expires = true,
				ignoreIfLineLastSpoken = false,
				line = line,
				name = null,
				nameIsInLine = false,
				suffix = null,
			});
		}

		void ConnectingMessage(Engine.Definitions definitions, Language language)
		{
			// Unlike PrintMessage, this reads parent.dialogueManager without a null check, so the
			// parent must already have one.
			var dm = parent.dialogueManager;
            dm.Clear();
			dm.Add(new Engine.Dialogue()
			{
				actor = null,
				addPeriod = false,
				addQuotes = false,
				expires = true,
				ignoreIfLineLastSpoken = false,
				line = definitions.GetSingleString(Engine.Symbols.Connecting, language),
				name = null,
				nameIsInLine = false,
				suffix = null,
			});
		}

		/// <summary>
		/// Always returns false after handing control back to the parent.
		/// </summary>
		public bool CancelItemAt(int itemIndex, Engine.IReadOnlyContext context, Engine.Definitions definitions, Engine.IAudioPlayer audioPlayer, Engine.ILocalizationProvider loc, int playerIndex)
		{
			ExitToParentMenu(context, audioPlayer);
			return false;
		}

		public void ExitToParentMenu(Engine.IReadOnlyContext context, Engine.IAudioPlayer audioPlayer)
		{
			// Hands the shared GameMenu back to the parent as host and resets it before calling
			// the parent and playing the back sound.
			gameMenu.host = parent;
			gameMenu.Reset();
			parent.CallProvie();
			audioPlayer.PlayCueGlobal(Engine.CueName.NavNegativeSound);
		}

		public bool IsActive => true;

		public Position Position => parent.Position;

		public int Width => parent.Width;

		public int Height => parent.Height;

		public bool DeferLayout => false;

		public bool IsCircular => false;

		public bool UseLeftRightNavigation => false;

		public bool UseLeftRightSelection => false;

		public bool UseDefaultPagingInput => true;

		public Engine.UI.TransitionDirection? Transition => null;

		public bool HasBackground => false;

		public int ItemsPerPage => 10;

		/// <summary>
		/// True while any source reports that it is still working.
		/// </summary>
		public bool Working
		{
			get
			{
				foreach (var source in listSources)
				{
					if (source.Working)
						return true;
				}
				return false;
			}
		}

		public void CustomInput(Engine.IReadOnlyContext context, Engine.IAudioPlayer audioPlayer, Engine.ILocalizationProvider loc, Engine.PlayerInput input, int playerIndex)
		{
		}

		/// <summary>
		/// Searches upward for the nearest server row, then shifts the selection and caret by the
		/// number of skipped rows, which is one less than the distance to that row. From row 3,
		/// with a header at row 2 and a server at row 1, itemIndex becomes 2. Returns false and
		/// changes nothing when no server row lies above. The byte index stops at 0.
		/// </summary>
		public bool OnPreviousItem(Engine.IReadOnlyContext context, int previousIndex, Engine.IAudioPlayer audioPlayer)
		{
			byte index = gameMenu.itemIndex;
			byte visualDecrement = 0;
			while (index-- > 0)
			{
				var _title = GetServerOrHeader(index, out var entry, out var empty);
				if (entry != null)
				{
					gameMenu.itemIndex -= visualDecrement;
					gameMenu.caretIndex -= visualDecrement;
					return true;
				}
				visualDecrement++;
			}
			return false;
		}

		/// <summary>
		/// Works like OnPreviousItem, downward and bounded by GetCount. From row 1, with a
		/// placeholder and a header at rows 2 and 3 and a server at row 4, itemIndex becomes 3.
		/// Returns false when no server row follows.
		/// </summary>
		public bool OnNextItem(Engine.IReadOnlyContext context, int previousIndex, Engine.IAudioPlayer audioPlayer)
		{
			int total = GetCount(context.Definitions);
			byte index = gameMenu.itemIndex;
			byte visualDecrement = 0;
			while (++index < total)
			{
				var _title = GetServerOrHeader(index, out var entry, out var empty);
				if (entry != null)
				{
					gameMenu.itemIndex += visualDecrement;
					gameMenu.caretIndex += visualDecrement;
					return true;
				}
				visualDecrement++;
			}
			return false;
		}

		public Rectangle? GetItemHitZone(Position start, int itemIndex) => null;

    }
}
