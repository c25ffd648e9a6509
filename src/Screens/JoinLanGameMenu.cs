/*
 * Lists discovered LAN games in the lobby's shared GameMenu and joins the chosen one. Each row is
 * drawn from a discovery entry and its decoded DiscoveryData: name, port, up to four player heads,
 * game type and language flag. Selecting a row runs JoinGame, which checks settings, joinability
 * and network availability before connecting; on success the lobby screen exits, on failure a
 * message goes to the lobby's dialogue manager. Cancelling hands the GameMenu back to the lobby.
 */
using System;
using System.Collections.Generic;
using Common;
using fwd.p2p;
using fwd.rollback;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Pixel3D;
using Pixel3D.Animations;
using RCRU.Configuration;
using RCRU.Engine;
using RCRU.Engine.Actors;
using RCRU.Engine.Controllers;
using RCRU.Engine.LocalData;
using RCRU.Engine.UI;
using RCRU.Helpers;

namespace RCRU.Screens
{
    /// <summary>
    /// Each list item is the discovery entry at the same index, read afresh on every draw and every
    /// select.
    /// </summary>
    class JoinLanGameMenu : IDrawableGameMenuHost
    {
        readonly IList<DiscoveredGame> discovery;
        readonly GameMenu gameMenu;
        readonly LobbyScreen parent;
        readonly byte[] joiningPlayerData;

        public bool IsActive { get { return true; } }
        public Position Position { get { return parent.Position; } }
        public int Width { get { return parent.Width; } }
        public int Height { get { return parent.Height; } }
        public bool DeferLayout { get { return false; } }
        public TransitionDirection? Transition { get { return null; } }
        public bool HasBackground { get { return false; } }
        public int ItemsPerPage { get { return 6; } }
        /// <summary>
        /// The item count follows the discovery list; DrawItemAt draws a no-games-found row when
        /// asked for index 0 with an empty list.
        /// </summary>
        public int GetCount(Definitions definitions) { return discovery.Count; }
        public bool IsCircular { get { return false; } }
        public bool UseLeftRightNavigation { get { return true; } }
        public bool UseLeftRightSelection { get { return false; } }
        public bool UseDefaultPagingInput { get { return true; } }

        /// <summary>
        /// The caret is hidden on every row while no games are listed.
        /// </summary>
        public bool ShouldDrawCaret(int itemIndex)
        {
            return discovery.Count > 0;
        }

        public JoinLanGameMenu(IList<DiscoveredGame> discovery, GameMenu gameMenu, LobbyScreen parent, byte[] joiningPlayerData)
        {
            this.discovery = discovery;
            this.gameMenu = gameMenu;
            this.parent = parent;
            this.joiningPlayerData = joiningPlayerData;
        }

        public bool TryGetTitle(CustomDrawContext drawContext, out string title, out Color color)
        {
            var language = drawContext.localSettings.language;
            title = drawContext.definitions.GetSingleStringUppercase(Symbols.ChooseServer, language);
            color = NESColors.ColumbiaBlue;
            return true;
        }

        public void Update(IReadOnlyContext context, Definitions definitions)
        {
            // Nothing to do here
        }

        public Position DrawItemAt(int itemIndex, ref Position itemPosition, Position offset, CustomDrawContext drawContext, bool blink)
        {
            var dc = drawContext;
            var language = dc.localSettings.language;

            var p = itemPosition;

            // Rows step 19 units apart, and the first item of the page is at y 180: with pageStart
            // 6, item 6 is at 180 and item 8 at 180 + 114 - 152 = 142.
            int leftX = -140;
            int y = 180 + gameMenu.pageStart * 19;

            y -= itemIndex * 19;

            p.X = leftX;
            p.Y = y;

            // Alternate line background
            if (gameMenu.pageStart % 2 != 0)
            {
                // A row is shaded when its index has the same parity as pageStart, so each page's
                // first row and every second row after it get the strip; for pageStart 6, items 6,
                // 8 and 10 are shaded.
                if (itemIndex % 2 != 0)
                {
                    dc.DrawFilledRectangle(new Vector2(-180, -y + 1), new Vector2(180 * 2, 12), LocalScreen.AlternateLine, 0);
                }
            }
            else
            {
                if (itemIndex % 2 == 0)
                {
                    dc.DrawFilledRectangle(new Vector2(-180, -y + 1), new Vector2(180 * 2, 12), LocalScreen.AlternateLine, 0);
                }
            }

            if (itemIndex == 0 && discovery.Count == 0)
            {
                string noGames = dc.definitions.GetSingleString(Symbols.NoGamesFound, language);
                dc.DrawString(dc.defaultFont, noGames, p.ToDisplay, NESColors.Silver);
            }

            if (discovery.Count > 0)
            {
                var game = discovery[itemIndex];
                var gameInfo = new DiscoveryData(game.applicationData);
                // The advertised name wins and the host string is the fallback when it is null.
                // Joinable games draw in white and the rest in silver; the same rule tints the
                // heads and the game type.
                string name = game.GameInfo.Name ?? game.HostString;
                dc.DrawString(dc.defaultFont, name, new Position(leftX, y, 0).ToDisplay, game.CanJoin ? NESColors.White : NESColors.Silver);

                // Draw host port
                const int port_to_end = 112;
                string port = string.Format(":{0}", game.EndPoint.Port);
                // A port the network layer does not report as known is drawn in Coquelicot instead
                // of silver.
                bool port_known = parent.game.network.PortIsKnown(game.EndPoint.Port);
                dc.DrawString(dc.defaultFont, port, new Position(leftX + port_to_end, y, 0).ToDisplay, port_known ? NESColors.Silver : NESColors.Coquelicot);

                // Draw player characters
                for (int i = 0; i < 4; i++)
                {
                    // Four head slots sit 19 units apart from leftX + 160; slots past the
                    // advertised player count show the generic Head animation, so a two-player
                    // game shows two character heads and then two blanks.
                    var skinPos = new Position(leftX + 160 + 19 * i, y - 19 + 3, 0);

                    if (gameInfo.PlayerCount > i)
                    {
                        var characterType = gameInfo.GetPlayerCharacterType(i);
                        var skinIndex = gameInfo.GetPlayerSelectedSkinIndex(i);
                        var head = dc.definitions.GetCharacterHead(characterType, skinIndex);
                        head.Frames[0].Draw(dc, skinPos, false, game.CanJoin ? NESColors.White : NESColors.Silver);
                    }
                    else
                    {
                        var head = dc.definitions.hud[new TagSet(Symbols.Head)];
                        head.Frames[0].Draw(dc, skinPos);
                    }
                }

                // Draw gametype (i.e. Story or Arena)
                dc.DrawString(dc.defaultFont, gameInfo.GameType == GameType.Arena
                                                  ? dc.definitions.GetSingleString(Symbols.Arena, language)
                                                  : dc.definitions.GetSingleString(Symbols.Story, language),
                              new Position(leftX + 235, y, 0).ToDisplay, game.CanJoin ? NESColors.ColumbiaBlue : NESColors.Silver);

                // Draw language
                var gameLanguage = gameInfo.Language;
                Animation lang;
                // Only EnUs and JaJp have a flag here; any other language throws
                // ArgumentOutOfRangeException during drawing.
                switch (gameLanguage)
                {
                    case Language.EnUs:
                        lang = dc.definitions.hud[new TagSet(Symbols.EnUs)];
                        lang.Frames[0].Draw(dc, new Position(leftX + 285, y - 13, 0), false, Color.White);
                        break;
                    case Language.JaJp:
                        lang = dc.definitions.hud[new TagSet(Symbols.JaJp)];
                        lang.Frames[0].Draw(dc, new Position(leftX + 285, y - 13, 0), false, Color.White);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Returns the row's left x with its y moved down by 15.
            p.Y -= 15;

            return p;
        }

        /// <summary>
        /// An empty list or a failed join plays the negative cue and keeps the menu open; a
        /// successful connect exits the whole lobby screen.
        /// </summary>
        public bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
        {
            if (discovery.Count == 0 || !JoinGame(definitions, itemIndex, context))
            {
                audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
                return false;
            }
            parent.ExitScreen();
            return true;
        }

        /// <summary>
        /// Each check returns false on failure, in order: local settings must exist, the entry must
        /// be joinable, and the game must allow starting or joining a network game before Connect
        /// is tried.
        /// </summary>
        bool JoinGame(Definitions definitions, int itemIndex, IReadOnlyContext context)
        {
            LocalSettings settings;
            if (!context.TryGetLocalSettings(out settings))
            {
                return false;
            }

            var gameInfo = discovery[itemIndex];
            var data = new DiscoveryData(gameInfo.applicationData);

            if (!gameInfo.CanJoin)
            {
                string status = GetCantJoinStatusMessage(gameInfo, definitions);
                PrintMessage(status);
                return false;
            }

            // Create pseudo-Serverentry from our discovery data, to pass into Connect
            var serverEntry = new ServerEntry(parent.game.definitions, data.Language)
            {
                friendlyName = gameInfo.GameInfo.Name,
                host = gameInfo.EndPoint.ToString()
            };
            // The endpoint is resolved from a ServerEntry built from the discovery data: the
            // advertised name, the discovered endpoint as host text, and the advertised language.
            var endpoint = parent.game.ResolveEndpoint(serverEntry);
            if (parent.game.CanStartOrJoinNetworkGame)
            {
                if (!parent.game.Connect(settings.playerName, joiningPlayerData, endpoint))
                {
                    // A failed Connect and a refused network start both show the ConnectingFailure
                    // text, with the localized LAN word as the reason.
                    FailedToConnectMessage(definitions, parent.uiContext.localSettings.language, definitions.GetSingleString(Symbols.LAN, parent.uiContext.localSettings.language));
                    return false;
                }
            }
            else
            {
                FailedToConnectMessage(definitions, parent.uiContext.localSettings.language, definitions.GetSingleString(Symbols.LAN, parent.uiContext.localSettings.language));
                return false;
            }
            return true;
        }

        string GetCantJoinStatusMessage(DiscoveredGame gameInfo, Definitions definitions)
        {
            // A non-null VersionMismatch takes precedence over a full game. A negative value gives
            // the too-old text, a positive one the too-new text, and zero the generic mismatch.
            // With no known reason, an empty string is returned and PrintMessage shows nothing.
            if (gameInfo.VersionMismatch != null)
            {
                if (gameInfo.VersionMismatch < 0)
                {
                    return definitions.GetSingleString(Symbols.GameVersionTooOld, parent.uiContext.localSettings.language);
                }
                if (gameInfo.VersionMismatch > 0)
                {
                    return definitions.GetSingleString(Symbols.GameVersionTooNew, parent.uiContext.localSettings.language);
                }
                return definitions.GetSingleString(Symbols.GameVersionMismatch, parent.uiContext.localSettings.language);
            }
            if (gameInfo.IsFull)
            {
                return definitions.GetSingleString(Symbols.GameIsFull, parent.uiContext.localSettings.language);
            }
            return string.Empty;
        }

        void FailedToConnectMessage(Definitions definitions, Language language, string localizedReason)
        {
            // ConnectingFailure is used as a format string, and the localized reason fills its
            // first placeholder.
            string status = string.Format(definitions.GetSingleString(Symbols.ConnectingFailure, language), localizedReason);
            PrintMessage(status);
        }

        void PrintMessage(string line)
        {
            // Nothing is shown without a parent and dialogue manager, or for a blank line.
            if (parent == null || parent.dialogueManager == null || string.IsNullOrWhiteSpace(line))
            {
                return;
            }
            var dialogueManager = parent.dialogueManager;
            // Clearing first makes the new message replace whatever was on screen.
            dialogueManager.Clear();
            // The line appears as written, with no speaker, quotes or period, and it expires on
            // its own.
            dialogueManager.Add(new Dialogue
            {
                actor = null,
                addPeriod = false,
                addQuotes = false,
                expires = true,
                ignoreIfLineLastSpoken = false,
                line = line,
                name = null,
                nameIsInLine = false,
                suffix = null
            });
        }

        /// <summary>
        /// Cancelling always returns to the lobby and reports false.
        /// </summary>
        public bool CancelItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
        {
            ExitToParentMenu(context, audioPlayer);
            return false;
        }

        /// <summary>
        /// The shared GameMenu is handed back to the lobby screen and reset before CallProvie runs
        /// on the parent.
        /// </summary>
        public void ExitToParentMenu(IReadOnlyContext context, IAudioPlayer audioPlayer)
        {
            gameMenu.host = parent;
            gameMenu.Reset();
            parent.CallProvie();
            audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
        }

        public void CustomInput(IReadOnlyContext context, IAudioPlayer audioPlayer, ILocalizationProvider loc, PlayerInput input, int playerIndex)
        {
        }

        public bool OnPreviousItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer)
        {
            return true;
        }

        public bool OnNextItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer)
        {
            return true;
        }

        public Rectangle? GetItemHitZone(Position start, int itemIndex)
        {
            return null;
        }
    }
}
