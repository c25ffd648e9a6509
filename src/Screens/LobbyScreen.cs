/*
 * Runs the network lobby menu, where the player picks whether to join or host a game and over
 * which transport, opens a server list or renames their player. The constructor starts platform
 * lobby queries when Steam or Galaxy is online, starts LAN discovery and sets the default game
 * types. Each update refreshes the discovered games and drives an animated character through an
 * arrive/talk/leave cycle. Choosing a menu item either swaps the embedded menu's host to a
 * sub-menu or cues an exit. The cued exit waits for the character's leave animation to finish
 * before the next screen is added and this one exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using fwd.p2p;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Pixel3D;
using Pixel3D.Animations;
using Pixel3D.Audio;
using RCRU.Engine;
using RCRU.Engine.UI;
using RCRU.Engine.UI.Helpers;
using fwd.rollback;
using fwd.rollback.input;

namespace RCRU.Screens
{
	/// <summary>
	/// Acts as its own menu host: the embedded localGameMenu draws four rows through DrawItemAt and
	/// routes selection and left/right input back here until a sub-menu replaces the host.
	/// </summary>
	class LobbyScreen : LocalScreen, IDrawableGameMenuHost, ISubMenu
    {
		readonly LocalScreen parent;
		/// <summary>
		/// Talk animations picked at random once the character has arrived; with seven entries,
		/// blink is chosen once in seven and each numbered talk two in seven.
		/// </summary>
		readonly List<TagSet> provieTalk;
		readonly Animation provieOn, provieOff;
		readonly DrawableGameMenu localGameMenu = new DrawableGameMenu();
		/// <summary>
		/// Plays enter, talk and exit animations in turn; it is replaced by a fresh player whenever
		/// a new talk animation starts.
		/// </summary>
		AnimationPlayer proviePlayer;
		ProvieState provieState;
		IList<DiscoveredGame> discovery;
		/// <summary>
		/// When set, UpdateScreen dismisses the character and exits once its exit animation is
		/// done, then clears the flag.
		/// </summary>
		bool exitCued;
		/// <summary>
		/// Screen to add on exit; it may be the parent, which is only added if no screen of its
		/// type is already present.
		/// </summary>
		GameScreen exitTo;

		#region singletons
		/// <summary>
		/// Static, so lobby queries created by one lobby screen are reused and restarted by later
		/// ones instead of being built again.
		/// </summary>
		public static ISteamGalaxyLobbyRequest publicLobbies;
		public static ISteamGalaxyLobbyRequest friendsOnlyLobbies;
		#endregion

		bool ISubMenu.IsActive => true;
		public TransitionDirection? Transition => null;
		public bool HasBackground => false;
		public int ItemsPerPage => 4;
		/// <summary>
		/// Ignores the definitions and always reports four rows, matching the four cases in
		/// DrawItemAt and SelectItemAt.
		/// </summary>
		public int GetCount(Definitions definitions) => ItemsPerPage;
		public bool IsCircular => true;
		public bool UseLeftRightNavigation => false;
		public bool UseLeftRightSelection => false;
		public bool UseDefaultPagingInput => true;
		public bool ShouldDrawCaret(int itemIndex) => true;
		public virtual Position Position => new Position(-180, 199, 0);
		public virtual int Width => 360;
		public virtual int Height => 100;
		public bool DeferLayout => false;

		/// <summary>
		/// True if either Steam or Galaxy is usable; it switches the join/host cycles to lobby
		/// types and disables the server list row.
		/// </summary>
		public static bool UseSteamOrGalaxyLobbies
		{
			get
			{
				var value = false;
				value |= SteamIntegration.Available;
				value |= GalaxyIntegration.Online;
				return value;
			}
		}

		/// <summary>
		/// Only Steam allows friends-only hosting; under Galaxy alone the host cycle skips that
		/// type.
		/// </summary>
		public static bool CanCreateFriendsGame
		{
			get
			{
				var value = false;
				value |= SteamIntegration.Available;
				return value;
			}
		}

		public LobbyScreen(UIContext uiContext, RCRUGame game, LocalScreen parent)
			: base(uiContext, game)
		{
			localGameMenu.host = this;

			this.parent = parent;
			if (SteamIntegration.Available)
			{
				// The null-coalescing keeps an existing request from an earlier screen and only
				// restarts it.
				publicLobbies = publicLobbies ?? new SteamPublicLobbyListRequest(RCRUGame.LobbyVersionString, game.LobbyDefinitionHashString);
				publicLobbies.Start();

				friendsOnlyLobbies = friendsOnlyLobbies ?? new SteamFriendLobbyListRequest(RCRUGame.LobbyVersionString, game.LobbyDefinitionHashString);
				friendsOnlyLobbies.Start();

				joinGameType = NetworkGameType.SteamOrGalaxyPublic;
				hostGameType = NetworkGameType.SteamOrGalaxyPublic;
			}

			// If Steam is also available, publicLobbies already holds the Steam request, so this
			// branch only starts that request again and creates no Galaxy request.
			if (GalaxyIntegration.Online)
			{
				publicLobbies = publicLobbies ?? new GalaxyPublicLobbyListRequest(RCRUGame.LobbyVersionString, game.LobbyDefinitionHashString);
				publicLobbies.Start();

				joinGameType = NetworkGameType.SteamOrGalaxyPublic;
				hostGameType = NetworkGameType.SteamOrGalaxyPublic;
			}

            // Duplicated tags weight the random pick in UpdateScreen toward the numbered talk
            // animations.
            this.provieTalk = new List<TagSet>
			{
				new TagSet(Symbols.LobbyProvieBlink),
				new TagSet(Symbols.LobbyProvieOne),
				new TagSet(Symbols.LobbyProvieOne),
				new TagSet(Symbols.LobbyProvieTwo),
				new TagSet(Symbols.LobbyProvieTwo),
				new TagSet(Symbols.LobbyProvieThree),
				new TagSet(Symbols.LobbyProvieThree)
			};
            this.provieOn = uiContext.definitions.lobbyScreen[new TagSet(Symbols.LobbyProvieEnter)];
            this.provieOff = uiContext.definitions.lobbyScreen[new TagSet(Symbols.LobbyProvieExit)];

			// Network and discovery are started here so that GetDiscoveredGames has results by the
			// time UpdateScreen polls it.
			uiContext.hud.game.StartNetwork();
			uiContext.hud.game.network.StartDiscovery();

			uiContext.audioPlayer.PlayMenuMusic(CueName.TitlesMusic);
		}

		/// <summary>
		/// Called when this screen becomes active again; a running network game is reset before the
		/// lobby is shown.
		/// </summary>
		public override void Reset(GameMenu gameMenu)
		{
			base.Reset(gameMenu);
			if (game.IsNetworkGame)
				game.Reset();
			// Puts the character at the final frame of its exit animation, as if it had just left,
			// so CallProvie can replay the entry from the start.
			provieState = ProvieState.Leaving;
			proviePlayer.SetWithoutRestart(provieOff);
			proviePlayer.frame = provieOff.FrameCount - 1;

			CallProvie();

			uiContext.audioPlayer.PlayMenuMusic(CueName.TitlesMusic);
		}

		/// <summary>
		/// Discovery is polled every frame, so the LAN count drawn by DrawScreen and the list
		/// handed to JoinLanGameMenu track the latest results.
		/// </summary>
		protected override void UpdateScreen(GameMenu gameMenu)
		{
			discovery = game.GetDiscoveredGames();
			localGameMenu.Update(localContext, uiContext.definitions);

			spinner.Tick();

			switch (provieState)
			{
				// Leaving and Arriving both re-select their animation each frame with
				// SetWithoutRestart, so a state change switches clips without restarting one that
				// is already playing.
				case ProvieState.Arriving:
					proviePlayer.SetWithoutRestart(this.provieOn);
					if (proviePlayer.Done)
						provieState = ProvieState.Arrived;
					break;
				case ProvieState.Arrived:
					// Waits for the current talk animation to end before choosing the next one, so
					// talks play back to back.
					if (!proviePlayer.Done)
						break;
					var index = Random.Next() % provieTalk.Count;
					var animation = uiContext.definitions.lobbyScreen[provieTalk[index]];
					proviePlayer = new AnimationPlayer(animation);
					break;
				case ProvieState.Leaving:
					proviePlayer.SetWithoutRestart(this.provieOff);
					if (proviePlayer.Done)
						provieState = ProvieState.Left;
					break;
				case ProvieState.Left:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// The tick runs after any new player is created, so a new talk animation advances on
			// the same frame it starts.
			proviePlayer.Tick();
			// An exit is only carried out after the character has fully left; until proviePlayer
			// is done the screen keeps updating.
			if (!exitCued) return;
			DismissProvie();
			if (proviePlayer.Done && !IsExiting)
			{
				// The type check stops a second copy of a screen, such as the parent, from being
				// stacked on top of the existing one.
				if (exitTo != null && !ScreenManager.HasScreen(exitTo.GetType()))
					ScreenManager.AddScreen(exitTo, null);
				exitCued = false;
				ExitScreen();
			}
		}

		/// <summary>
		/// Does nothing if the character is already arriving or present, so repeated calls do not
		/// restart the entry animation.
		/// </summary>
		public void CallProvie()
		{
			if (provieState == ProvieState.Arrived || provieState == ProvieState.Arriving)
				return;
			provieState = ProvieState.Arriving;
		}

		/// <summary>
		/// Does nothing if the character is leaving or gone, so the per-frame call from
		/// UpdateScreen keeps the exit animation running rather than restarting it.
		/// </summary>
		void DismissProvie()
		{
			if (provieState == ProvieState.Left || provieState == ProvieState.Leaving)
				return;
			provieState = ProvieState.Leaving;
		}

		enum ProvieState : byte
		{
			Arriving,
			Arrived,
			Leaving,
			Left
		}

		/// <summary>
		/// The status line drawn depends on who hosts the menu: a working Steam join sub-menu shows
		/// searching, while the lobby menu on the Join row shows a lobby or LAN count.
		/// </summary>
		protected override void DrawScreen(DrawableGameMenu gameMenu)
		{
			Draw(blankScreen.CurrentFrame, Position.Zero);

			var searching = "";
			if (SteamIntegration.Available)
			{
				var joinMenu = localGameMenu.host as JoinInternetGameMenu;
				if (localGameMenu.host is JoinInternetGameMenu && joinMenu.Working)
				{
					searching = uiContext.loc.GetSingleString(Symbols.SearchingForGames);
					Draw(spinner.CurrentFrame, new Position(20, 35, 0));
					DrawText(uiContext.defaultFont, searching, new Position(44, 46, 0));
				}

				// Counts public and friends-only lobbies together; for example, two public and one
				// friends lobby give three, which uses the plural "found games" format with 3.
				if (localGameMenu.host is LobbyScreen && localGameMenu.itemIndex == 0 && joinGameType == NetworkGameType.SteamOrGalaxyPublic)
				{
					var numberOfLobbies = 0;
					numberOfLobbies += publicLobbies.Results.Count;
					numberOfLobbies += friendsOnlyLobbies.Results.Count;
					switch (numberOfLobbies)
					{
						case 0:
							searching = uiContext.loc.GetSingleString(Symbols.SearchingForGames);
							break;
						case 1:
							searching = uiContext.loc.GetSingleString(Symbols.FoundGame);
							break;
						default:
							searching = string.Format(uiContext.loc.GetSingleString(Symbols.FoundGames), numberOfLobbies);
							break;
					}
					Draw(spinner.CurrentFrame, new Position(20, 35, 0));
					DrawText(uiContext.defaultFont, searching, new Position(44, 46, 0));
				}
			}

			// With LAN selected, the count comes from local discovery instead: 0 shows searching,
			// 1 shows a single found game, and 5 formats the plural text with 5.
			if (discovery != null && localGameMenu.host is LobbyScreen && localGameMenu.itemIndex == 0 && joinGameType == NetworkGameType.LanOnly)
			{
				switch (discovery.Count)
				{
					case 0:
						searching = uiContext.loc.GetSingleString(Symbols.SearchingForGames);
						break;
					case 1:
						searching = uiContext.loc.GetSingleString(Symbols.FoundGame);
						break;
					default:
						searching = string.Format(uiContext.loc.GetSingleString(Symbols.FoundGames), discovery.Count);
						break;
				}
				Draw(spinner.CurrentFrame, new Position(20, 35, 0));
				DrawText(uiContext.defaultFont, searching, new Position(44, 46, 0));
			}

			// The character is drawn after the menu so it sits on top, and only once an animation
			// has been assigned.
			localGameMenu.Draw(DrawContext);
			if (proviePlayer.animation != null)
				Draw(proviePlayer.CurrentFrame, Position.Zero);
		}

		public override void HandleInput(GameMenu gameMenu, MultiInputState currentInput, MultiInputState lastInput)
		{
			if (IsExiting) return;
			// Backing out of a sub-menu is checked first, so the cancel input is not also seen by
			// the menu.
			if (TryExitSubMenuForGroup(localContext, localGameMenu, currentInput, lastInput))
				return;

			localGameMenu.HandleInput(localContext, uiContext.definitions, uiContext.audioPlayer, uiContext.loc);
		}

		public bool TryGetTitle(CustomDrawContext drawContext, out string title, out Microsoft.Xna.Framework.Color color)
		{
			var language = drawContext.localSettings.language;
			title = drawContext.definitions.GetSingleStringUppercase(Symbols.GameType, language);
			color = NESColors.ColumbiaBlue;
			return true;
		}

		public void Update(IReadOnlyContext context, Definitions definitions)
		{
		}

		/// <summary>
		/// Each row is laid out 150 units right of and 49 units above the given item position, and
		/// the caller's position is stepped up by 15 for the next row.
		/// </summary>
		public Position DrawItemAt(int itemIndex, ref Position itemPosition, Position offset, CustomDrawContext drawContext, bool blink)
		{
			var dc = drawContext;
			var language = dc.localSettings.language;
			var drawPosition = itemPosition;
			drawPosition.Y -= 49;
			drawPosition.X += 150;
			var top = 150;

			// Even rows get a background stripe: row 0 is at y -149 and row 2 at y -123, each 12
			// high and 360 wide.
			if (itemIndex % 2 == 0)
				dc.DrawFilledRectangle(new Vector2(-180, -top + 1 + itemIndex * 13), new Vector2(360, 12), AlternateLine);

			var lineColor = Color.White;
			string str;
			switch (itemIndex)
			{
				case 0:
				{
					// The Join row reads "Join", two spaces, the selected type, two spaces,
					// "Game", with carets around the type to show that left and right change it.
					var spaceWidth = (int)dc.defaultFont.MeasureString(" ").X;
					str = dc.definitions.GetSingleString(Symbols.Join, language);
					var drawAt = drawPosition;
					drawContext.DrawString(drawContext.defaultFont, str, drawAt.ToDisplay, lineColor);
					drawAt.X += (int)dc.defaultFont.MeasureString(str).X + (spaceWidth * 2);

					var leftCaretPos = drawAt;
					str = ResolveJoinGameString(dc, language, joinGameType);
					drawContext.DrawString(drawContext.defaultFont, str, drawAt.ToDisplay, NESColors.Jasmine);
					drawAt.X += (int)dc.defaultFont.MeasureString(str).X;
					var rightCaretPos = drawAt;

					drawAt.X += spaceWidth * 2;
					str = dc.definitions.GetSingleString(Symbols.Game, language);
					drawContext.DrawString(drawContext.defaultFont, str, drawAt.ToDisplay, lineColor);

					// The carets are moved 11 up and placed 3 left of the type's start and 1 right
					// of its end so they frame the text.
					leftCaretPos.Y -= 11;
					leftCaretPos.X -= 3;
					caret.CurrentFrame.Draw(dc, leftCaretPos, true, NESColors.Jasmine);
					rightCaretPos.Y -= 11;
					rightCaretPos.X += 1;
					caret.CurrentFrame.Draw(dc, rightCaretPos, false, NESColors.Jasmine);
					break;
				}
				case 1:
				{
					var spaceWidth = (int)dc.defaultFont.MeasureString(" ").X;
					str = dc.definitions.GetSingleString(Symbols.Host, language);
					// The Host row is laid out like the Join row, shifted 2 lower, and uses the
					// host-type labels, which tell private, friends and public lobbies apart.
					drawPosition.Y += 2;
					var drawAt = drawPosition;
					drawContext.DrawString(drawContext.defaultFont, str, drawAt.ToDisplay, lineColor);
					drawAt.X += (int)dc.defaultFont.MeasureString(str).X + (spaceWidth * 2);
                    
					var leftCaretPos = drawAt;
					str = ResolveHostGameString(dc, language, hostGameType);
					drawContext.DrawString(drawContext.defaultFont, str, drawAt.ToDisplay, NESColors.Jasmine);
					drawAt.X += (int)dc.defaultFont.MeasureString(str).X;
					var rightCaretPos = drawAt;

					drawAt.X += spaceWidth * 2;
					str = dc.definitions.GetSingleString(Symbols.Game, language);
					drawContext.DrawString(drawContext.defaultFont, str, drawAt.ToDisplay, lineColor);

					leftCaretPos.Y -= 11;
					leftCaretPos.X -= 3;
					caret.CurrentFrame.Draw(dc, leftCaretPos, true, NESColors.Jasmine);
					rightCaretPos.Y -= 11;
					rightCaretPos.X += 1;
					caret.CurrentFrame.Draw(dc, rightCaretPos, false, NESColors.Jasmine);
					break;
				}
				case 2:
					// The server list row is drawn in silver when lobbies are in use, matching
					// SelectItemAt, which rejects it then.
					lineColor = UseSteamOrGalaxyLobbies ? NESColors.Silver : lineColor;
					str = dc.definitions.GetSingleString(Symbols.ServerList, language);
					drawPosition.Y += 4;
					drawContext.DrawString(drawContext.defaultFont, str, drawPosition.ToDisplay, lineColor);
					break;
				case 3:
					// When lobby hosting is selected, the row shows the platform player name in
					// silver instead of the rename option, and SelectItemAt rejects it.
					if (!UseSteamOrGalaxyLobbies || hostGameType == NetworkGameType.LanOnly)
					{
						str = dc.definitions.GetSingleString(Symbols.RenameArenaPlayer, language);
						drawPosition.Y += 6;
						drawContext.DrawString(drawContext.defaultFont, str, drawPosition.ToDisplay, lineColor);
					}
					else
					{
						drawPosition.Y += 6;
						drawContext.DrawString(drawContext.defaultFont, PlatformHelpers.PlayerNameOrEmpty, drawPosition.ToDisplay, NESColors.Silver);
						this.DrawScrollingLine(localGameMenu, drawContext, itemPosition, drawPosition, itemIndex, PlatformHelpers.PlayerNameOrEmpty, NESColors.Silver);
					}
					break;
				default:
					throw new ArgumentException();
			}
			// Moves both positions up 15 so the next row and the returned position follow this
			// row's spacing.
			itemPosition.Y -= 15;
			drawPosition.Y -= 15;

			return drawPosition;
		}

		/// <summary>
		/// All three lobby types show the same "Lobby" label for joining, since the host's lobby
		/// type decides visibility.
		/// </summary>
		private static string ResolveJoinGameString(CustomDrawContext dc, Language language, NetworkGameType networkGameType)
		{
			switch (networkGameType)
			{
				case NetworkGameType.LanOnly:
					return dc.definitions.GetSingleString(Symbols.LAN, language);
				case NetworkGameType.Internet:
					return dc.definitions.GetSingleString(Symbols.Internet, language);

				case NetworkGameType.SteamOrGalaxyInviteOnly:
				case NetworkGameType.SteamOrGalaxyFriendsOnly:
				case NetworkGameType.SteamOrGalaxyPublic:
					return dc.definitions.GetSingleString(Symbols.Lobby, language);

				// These console types fall through to the default and show the local label.
				case NetworkGameType.XBoxLiveMatchmaking:
				case NetworkGameType.XBoxLiveSearch:
				case NetworkGameType.PSNLiveMatchmaking:

				default:
					return dc.definitions.GetSingleString(Symbols.Local, language);
			}
		}

		private static string ResolveHostGameString(CustomDrawContext dc, Language language, NetworkGameType networkGameType)
		{
			switch (networkGameType)
			{
				case NetworkGameType.LanOnly:
					return dc.definitions.GetSingleString(Symbols.LAN, language);
				case NetworkGameType.Internet:
					return dc.definitions.GetSingleString(Symbols.Internet, language);

				case NetworkGameType.SteamOrGalaxyInviteOnly:
					return dc.definitions.GetSingleString(Symbols.LobbyPrivate, language);
				case NetworkGameType.SteamOrGalaxyFriendsOnly:
					return dc.definitions.GetSingleString(Symbols.LobbyFriends, language);
				case NetworkGameType.SteamOrGalaxyPublic:
					return dc.definitions.GetSingleString(Symbols.LobbyPublic, language);

				case NetworkGameType.XBoxLiveMatchmaking:
				case NetworkGameType.XBoxLiveSearch:
				case NetworkGameType.PSNLiveMatchmaking:

				default:
					return dc.definitions.GetSingleString(Symbols.Local, language);
			}
		}

		/// <summary>
		/// Switches on localGameMenu.itemIndex rather than the itemIndex argument, and always
		/// returns false.
		/// </summary>
		public bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			switch (localGameMenu.itemIndex)
            {
				case 0:
					// Join
					exitCued = true;
					exitTo = new SaveGameScreen(uiContext, game, this, joinGameType);
					audioPlayer.PlayCueGlobal(CueName.NavSelectSound);
					return false;
				case 1:
					// Host
					exitCued = true;
					// The extra true argument is what sets the host flow apart from the join flow,
					// which uses the same screen type.
					exitTo = new SaveGameScreen(uiContext, game, this, hostGameType, true);
					audioPlayer.PlayCueGlobal(CueName.NavSelectSound);
					return false;
                case 2:
					// Server list, unavailable when lobbies are in use
					if (UseSteamOrGalaxyLobbies)
					{
						audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
						return false;
					}
					DismissProvie();
					localGameMenu.host = new ServerListMenu(uiContext, localGameMenu, this);
					localGameMenu.Reset();
					audioPlayer.PlayCueGlobal(CueName.NavSelectSound);
					return false;
                case 3:
					// Renaming is refused only when lobby hosting is selected, where the platform
					// name is shown instead.
					if (UseSteamOrGalaxyLobbies && hostGameType != NetworkGameType.LanOnly)
					{
						audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
						return false;
					}
					// Set Username
					exitCued = true;
					exitTo = new NameEntryScreen(uiContext, game, (PlayerIndex)playerIndex, null, CharacterType.None, null, this);
					audioPlayer.PlayCueGlobal(CueName.NavSelectSound);
					return false;
            }
            return false;
		}

		/// <summary>
		/// Opens the join sub-menu with the given joining player's data: LAN uses the discovered
		/// games, and any other type gets a server list built from the available sources.
		/// </summary>
		public bool JoinDialogueAsRogue(IAudioPlayer audioPlayer, NetworkGameType networkGameType, byte[] joiningPlayerData)
		{
			// Makes sure a list exists for JoinLanGameMenu even if no update has run yet.
			if (discovery == null)
				discovery = game.GetDiscoveredGames();
			IServerListSource[] sources;
			if (UseSteamOrGalaxyLobbies)
			{
				var list = new List<IServerListSource>();
				// Each lobby request is restarted before it is wrapped, so the list shows current
				// results; a missing friends request, as under Galaxy alone, is skipped.
				if (publicLobbies != null)
				{
					publicLobbies.Start();
					list.Add(new SteamGalaxyServerListSource(publicLobbies, Symbols.LobbyPublic));
				}
				if (friendsOnlyLobbies != null)
				{
					friendsOnlyLobbies.Start();
					list.Add(new SteamGalaxyServerListSource(friendsOnlyLobbies, Symbols.LobbyFriends));
				}
				sources = list.ToArray();
			}
			else
				sources = new IServerListSource[] { new LocalServerListSource(Symbols.Local) };
			DismissProvie();
			// The reset happens before the host swap, unlike the server list path, which sets the
			// host and then resets.
			localGameMenu.Reset();
			localGameMenu.host = networkGameType != NetworkGameType.LanOnly 
									? (IGameMenuHost)new JoinInternetGameMenu(uiContext, localGameMenu, this, sources, joiningPlayerData) 
									: new JoinLanGameMenu(discovery, localGameMenu, this, joiningPlayerData);
			audioPlayer.PlayCueGlobal(CueName.NavSelectSound);
			return false;
		}

		/// <summary>
		/// Cancel on any row returns to the parent through the same cued exit as the other choices.
		/// </summary>
		public bool CancelItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			ExitToParentMenu(context, audioPlayer);
			return false;
		}

		public void ExitToParentMenu(IReadOnlyContext context, IAudioPlayer audioPlayer)
		{
			exitCued = true;
			exitTo = parent;
			audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
		}

		/// <summary>
		/// Both types default to LAN; the constructor switches them to public lobbies when Steam or
		/// Galaxy is online.
		/// </summary>
		NetworkGameType joinGameType = NetworkGameType.LanOnly;
		NetworkGameType hostGameType = NetworkGameType.LanOnly;

		/// <summary>
		/// Left and right on the Join row give the same result, because each direction only toggles
		/// between LAN and one other type; any type outside the switch is left unchanged.
		/// </summary>
		public void CustomInput(IReadOnlyContext context, IAudioPlayer audioPlayer, ILocalizationProvider loc, PlayerInput input, int playerIndex)
		{
			if (localGameMenu.itemIndex == 0)
			{
				if (input.WentDownDirection(PlayerButton.Right))
                {
                    audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
					if (UseSteamOrGalaxyLobbies)
					{
						switch (joinGameType)
						{
							case NetworkGameType.LanOnly:
								joinGameType = NetworkGameType.SteamOrGalaxyPublic;
								break;
							case NetworkGameType.SteamOrGalaxyPublic:
								joinGameType = NetworkGameType.LanOnly;
								break;
						}
					}
					else
					{
						switch (joinGameType)
						{
							case NetworkGameType.LanOnly:
								joinGameType = NetworkGameType.Internet;
								break;
							case NetworkGameType.Internet:
								joinGameType = NetworkGameType.LanOnly;
								break;
						}
					}
				}

				if (input.WentDownDirection(PlayerButton.Left))
				{
                    audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
					if (UseSteamOrGalaxyLobbies)
					{
						switch (joinGameType)
						{
							case NetworkGameType.LanOnly:
								joinGameType = NetworkGameType.SteamOrGalaxyPublic;
								break;
							case NetworkGameType.SteamOrGalaxyPublic:
								joinGameType = NetworkGameType.LanOnly;
								break;
						}
					}
					else
					{
						switch (joinGameType)
						{
							case NetworkGameType.LanOnly:
								joinGameType = NetworkGameType.Internet;
								break;
							case NetworkGameType.Internet:
								joinGameType = NetworkGameType.LanOnly;
								break;
						}
					}
				}
			}
			if (localGameMenu.itemIndex == 1)
			{
				if (input.WentDownDirection(PlayerButton.Right))
				{
					// Handle Cycling
					audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
					// With lobbies, right cycles LAN to friends to public and back to LAN, and
					// left runs the reverse; without Steam, friends is skipped, so both directions
					// toggle LAN and public.
					if (UseSteamOrGalaxyLobbies)
					{
						switch (hostGameType)
						{
							case NetworkGameType.LanOnly:
								hostGameType = CanCreateFriendsGame ? NetworkGameType.SteamOrGalaxyFriendsOnly : NetworkGameType.SteamOrGalaxyPublic;
								break;
							case NetworkGameType.SteamOrGalaxyFriendsOnly:
								hostGameType = NetworkGameType.SteamOrGalaxyPublic;
								break;
							case NetworkGameType.SteamOrGalaxyPublic:
								hostGameType =  NetworkGameType.LanOnly;
								break;
						}
					}
					else
					{
						// Without lobbies, hosting only toggles between LAN and Internet.
						switch (hostGameType)
						{
							case NetworkGameType.LanOnly:
								hostGameType = NetworkGameType.Internet;
								break;
							case NetworkGameType.Internet:
								hostGameType = NetworkGameType.LanOnly;
								break;
						}
					}
				}

				if (input.WentDownDirection(PlayerButton.Left))
				{
					// Handle Cycling
					audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
					if (UseSteamOrGalaxyLobbies)
					{
						switch (hostGameType)
						{
							case NetworkGameType.LanOnly:
								hostGameType = NetworkGameType.SteamOrGalaxyPublic;
								break;
							case NetworkGameType.SteamOrGalaxyFriendsOnly:
								hostGameType = NetworkGameType.LanOnly;
								break;
							case NetworkGameType.SteamOrGalaxyPublic:
								hostGameType = CanCreateFriendsGame ? NetworkGameType.SteamOrGalaxyFriendsOnly : NetworkGameType.LanOnly;
								break;
						}
					}
					else
					{
						switch (hostGameType)
						{
							case NetworkGameType.LanOnly:
								hostGameType = NetworkGameType.Internet;
								break;
							case NetworkGameType.Internet:
								hostGameType = NetworkGameType.LanOnly;
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Always allows moving to the previous or next row.
		/// </summary>
		public bool OnPreviousItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer)
		{
			return true;
        }

		public bool OnNextItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer)
		{
			return true;
        }

		/// <summary>
		/// The hit zone matches the row text's 150-unit offset; it is 150 wide and 12 high,
		/// starting 56 above the item position.
		/// </summary>
		public Microsoft.Xna.Framework.Rectangle? GetItemHitZone(Position start, int itemIndex)
		{
			return new Rectangle(start.X + 150, start.Y - 56, 150, 12);
		}

		public override bool IsAPureLocalScreen => true;
	}
}
