/*
 * Drives the real game against Peer, a second network end in this process: a P2PNetwork and a
 * GameStateManager advanced by a RollbackDriver, stepped after every game frame through
 * GameDriver.AfterEachFrame. SkipToTitle, EnterLobby, HostFromTheLobby and WithAJoinedPeer bring
 * the game to the title, into the lobby and then to hosting or joined, each building on the one
 * before. Tests then check the shared setup state, inputs in both directions, desync dump files,
 * saving from the pause menu, the servers.txt list and the network panic screen. Each test shuts
 * the game's network in finally, even when an assert fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common;
using fwd.p2p;
using fwd.p2p.Config;
using fwd.rollback;
using Microsoft.Xna.Framework.Input;
using RCRU.Configuration;
using RCRU.Engine;
using RCRU.Engine.LevelBehaviours;
using RCRU.Engine.Levels;
using RCRU.Engine.UI;
using RCRU.Engine.LocalData;
using RCRU.Engine.Unlocks;
using RCRU.Screens;
using RCRU.Screens.Modals;
using Xunit;

namespace RCRU.Tests
{
	/// <summary>
	/// Tests in one xUnit collection run one at a time, which these need: they share static game
	/// state, files beside the test assembly and fixed local ports.
	/// </summary>
	[Collection("Game")]
	public class LobbyTests
	{
		/// <summary>A second RCRU on this machine as the network sees it: the network replacement stepping a game state of its own.</summary>
		internal sealed class Peer : IAcceptsDesyncDumps, IDisposable
		{
			public readonly P2PNetwork network;
			public readonly GameStateManager manager;
			public readonly RollbackDriver driver;
			/// <summary>
			/// Passed to the rollback driver on each Step; a test sets an entry to make the peer's
			/// player press buttons.
			/// </summary>
			public MultiInputState input;
			public int dumps;

			public Peer(RCRUGame game, int[] ports = null, byte[] gameInfo = null)
			{
				// Without ports it uses 7278 and 7279. Without gameInfo it sends the game's own
				// lobby definition hash, decoded from base 64, so the game accepts it; other bytes
				// make the game refuse the connection.
				network = new P2PNetwork(new NetworkAppConfig("RCRU", ports ?? new[] { 7278, 7279 }, 87, gameInfo ?? Convert.FromBase64String(game.LobbyDefinitionHashString)), null, null);
				// Built on the game's definitions and definition table, so both sides simulate
				// from the same data.
				manager = new GameStateManager(null, game.definitions, game.gameStateManager.definitionTable, null, null, null);
				driver = new RollbackDriver(manager, this, network, 17);
			}

			/// <summary>
			/// Each read serializes new join data for Ryan with an empty unlock collection; the
			/// hosting test expects that character for player 1.
			/// </summary>
			public static byte[] JoinData => new PlayerJoinData { unlockCollection = new UnlockCollection(), selectedCharacter = new SelectedCharacter(CharacterType.Ryan, 0) }.SerializePJD();

			/// <summary>Hosts a LAN game, or with a lobby user's id a game joined through its lobby.</summary>
			public void Host(ulong lobbyUser = 0)
			{
				// The setup room is made current before StartGame, so the hosted state starts in
				// GameSetupLevel. A nonzero lobbyUser turns both lobby flags on and is passed
				// along.
				manager.LocalSetAsCurrentLevel(manager.definitions.levels[Level.GameSetupPath], Symbols.DefaultSpawn);
				network.StartGame(driver, "Peer", JoinData, "Peer's game", lobbyUser != 0, lobbyUser != 0, lobbyUser);
			}

			public void Step()
			{
				// Network messages are taken in first, then the driver advances one
				// RollbackDriver.FrameTime with the current input.
				network.Update();
				driver.Update(RollbackDriver.FrameTime, input);
			}

			public void ExportSimpleDesyncFrame(byte[] localSnapshot) => dumps++;
			public void ExportComparativeDesyncDump(byte[] lastGoodSnapshot, byte[] localSnapshot, byte[] remoteSnapshot) => dumps++;
			public void Dispose() => network.Shutdown();
		}

		/// <summary>
		/// Returns an empty array, not an exception, when Saves does not exist, as after
		/// ClearLocalFiles, so Assert.Empty holds before any dump.
		/// </summary>
		static string[] DesyncFiles => Directory.Exists(SaveGame.SavesDirectory) ? Directory.GetFiles(SaveGame.SavesDirectory, "Desync*") : new string[0];

		/// <summary>
		/// The cast throws unless the current level behaviour is a MenuLevel, as the setup room is.
		/// </summary>
		static int SetupMenuItem(GameStateManager manager) => ((MenuLevel)manager.GameState.currentLevelBehaviour).gameMenu.itemIndex;

		/// <summary>
		/// The condition is tested before each press, so one already true costs no press; after
		/// tries presses of ten frames each the assert fails.
		/// </summary>
		internal static void PressUntil(GameDriver driver, Keys key, Func<bool> condition, int tries = 60)
		{
			for (int i = 0; i < tries && !condition(); i++)
				driver.Press(key);
			Assert.True(condition(), "pressing " + key + " did not get there");
		}

		// a key skips each bumper and the title's intro (Up does nothing on the title itself)
		internal static void SkipToTitle(GameDriver driver)
		{
			// titleState is private, so it is read by reflection.
			var state = typeof(TitleScreen).GetField("titleState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			driver.StepUntil(() => driver.Screens != null && driver.Top<LicensorScreen>() != null);
			PressUntil(driver, Keys.Up, () => driver.Top<TitleScreen>() is TitleScreen title && (TitleScreen.TitleState)state.GetValue(title) == TitleScreen.TitleState.Title);
			driver.Step(10);
		}

		/// <summary>
		/// With atTitle the caller has already reached the title, as WithAJoinedPeer has after
		/// writing its save. Right, Right, Z then opens the lobby, and 60 frames pass once it is on
		/// top.
		/// </summary>
		internal static void EnterLobby(GameDriver driver, bool atTitle = false)
		{
			if (!atTitle)
				SkipToTitle(driver);
			driver.Press(Keys.Right, Keys.Right, Keys.Z);
			driver.StepUntil(() => driver.Top<LobbyScreen>() != null, 300);
			driver.Step(60);
		}

		static void HostFromTheLobby(GameDriver driver)
		{
			EnterLobby(driver);
			// Down, then Z repeated until the game is networked, must leave it as server in
			// GameSetupLevel.
			driver.Press(Keys.Down);
			PressUntil(driver, Keys.Z, () => driver.game.IsNetworkGame);
			Assert.True(driver.game.network.IsServer);
			Assert.IsType<GameSetupLevel>(driver.game.gameStateManager.GameState.currentLevelBehaviour);
		}

		/// <summary>Runs the game joined, from its Lobby, to a peer hosting on this machine (with a save of the given character).</summary>
		static void WithAJoinedPeer(Action<GameDriver, Peer> test, CharacterType? saved = null)
		{
			using (var driver = new GameDriver())
			{
				SkipToTitle(driver);
				var game = driver.game;
				if (saved != null)
				{
					// The save is on disk before the peer exists, so the lobby join sends its
					// character; the first test expects it on the peer's player 1.
					var save = SaveGame.NewGame(game.definitions, Language.EnUs, false, false);
					save.selectedCharacters[0] = new SelectedCharacter(saved.Value);
					save.WriteToFile(game.definitions);
				}
				using (var peer = new Peer(game))
				{
					try
					{
						// The peer hosts before the game enters the lobby, and AfterEachFrame
						// steps it with every game frame from here on.
						peer.Host();
						driver.AfterEachFrame = peer.Step;
						EnterLobby(driver, true);
						PressUntil(driver, Keys.Z, () => game.network.IsApplicationConnected);
						test(driver, peer);
					}
					finally
					{
						// Runs before the using block disposes the peer, so the game's end of the
						// connection closes first.
						game.network?.Shutdown();
					}
				}
			}
		}

		[Fact]
		public void JoiningALanGameFoundOnThisMachineTakesTheHostsStateAndStepsItsFrames()
		{
			WithAJoinedPeer((driver, peer) =>
			{
				var game = driver.game;

				// the joiner's player is on the host, and the joiner runs the host's game setup room with both players
				Assert.Equal(1, game.network.LocalPeerInfo.InputAssignment.GetFirstAssignedPlayerIndex());
				driver.StepUntil(() => peer.manager.GameState.GetPlayerIncludeInactive(1) != null, 60);
				driver.StepUntil(() => game.gameStateManager.GameState.currentLevelBehaviour is GameSetupLevel, 60);
				Assert.Equal(CharacterType.Ryan, game.gameStateManager.GameState.GetPlayerIncludeInactive(0).Type);
				Assert.Equal(CharacterType.Bruno, peer.manager.GameState.GetPlayerIncludeInactive(1).Type); // the save's character

				// inputs pass both ways: the peer's Down, then the joiner's, move the one setup menu on both sides
				peer.input[0] = new InputState(1u << (int)PlayerButton.Down);
				driver.Step(3);
				peer.input[0] = default(InputState);
				driver.Press(Keys.Down);
				driver.Step(20);
				Assert.Equal(2, SetupMenuItem(peer.manager));
				Assert.Equal(2, SetupMenuItem(game.gameStateManager));

				// the peers compare their states every 2 s from the join on: they must agree
				driver.Step(150);
				Assert.Equal(0, peer.dumps);
				Assert.Empty(DesyncFiles);
			}, CharacterType.Bruno);
		}

		[Fact]
		public void HostingFromTheLobbyTakesAPeerAndWritesDesyncDumpsOnlyWhenTheStatesDiffer()
		{
			using (var driver = new GameDriver())
			{
				var game = driver.game;
				try
				{
					HostFromTheLobby(driver);
					using (var peer = new Peer(game))
					{
						driver.AfterEachFrame = peer.Step;
						// The peer finds the hosted game by LAN discovery under the name the game
						// gave it, then connects to the first discovered entry.
						peer.network.StartDiscovery();
						driver.StepUntil(() => peer.network.Discovery.Items.Any(g => g.GameInfo.Name == "Player's game"), 120);
						peer.network.ConnectToGame(peer.driver, "Peer", Peer.JoinData, peer.network.Discovery.Items[0].EndPoint, 0, 0);
						driver.StepUntil(() => game.gameStateManager.GameState.GetPlayerIncludeInactive(1) != null, 60);
						Assert.Equal(CharacterType.Ryan, game.gameStateManager.GameState.GetPlayerIncludeInactive(1).Type);

						// a join is no difference
						driver.Step(150);
						Assert.Empty(DesyncFiles);

						// a real one: both sides dump it once, the host both its own snapshot and the comparison with the peer's
						peer.manager.GameState.frameCounter += 7;
						driver.StepUntil(() => DesyncFiles.Length == 2, 300);
						Assert.Equal(1, peer.dumps);
						// The simple dump starts with a zero-terminated ASCII tag; its last bytes
						// are checked below against the comparative dump.
						var simple = File.ReadAllBytes(DesyncFiles.Single(f => Path.GetFileName(f).StartsWith("Desync Simple")));
						Assert.StartsWith("loop Desync Simple\0", Encoding.ASCII.GetString(simple));
						// The comparative dump is a text header starting "desync " and ending at a
						// zero byte, four uint32 words of the definition hash, then three
						// snapshots, each an Int32 length followed by that many bytes.
						using (var comparative = new BinaryReader(File.OpenRead(DesyncFiles.Single(f => Path.GetFileName(f).StartsWith("Desync Comparative")))))
						{
							Assert.StartsWith("desync ", Encoding.ASCII.GetString(comparative.ReadBytes(7)));
							// Skips the rest of the header, up to and including its zero byte.
							while (comparative.ReadByte() != 0)
							{
							}
							var hash = game.DefinitionHash;
							Assert.Equal(new[] { hash.v1, hash.v2, hash.v3, hash.v4 }, Enumerable.Range(0, 4).Select(i => comparative.ReadUInt32()));
							var snapshots = Enumerable.Range(0, 3).Select(i => comparative.ReadBytes(comparative.ReadInt32())).ToArray();
							Assert.NotEmpty(snapshots[0]);
							// The two later snapshots differ, since the states did, and the simple
							// file ends with the same bytes as the second of them.
							Assert.NotEqual(snapshots[1], snapshots[2]);
							Assert.Equal(simple.Skip(simple.Length - snapshots[1].Length), snapshots[1]);
						}
					}
				}
				finally
				{
					game.network?.Shutdown();
				}
			}
		}

		[Fact]
		public void InANetworkGameOnePressOnThePauseMenuSavesOrOpensTheExitToTitleQuestion()
		{
			WithAJoinedPeer((driver, peer) =>
			{
				var game = driver.game;
				driver.StepUntil(() => game.gameStateManager.GameState.currentLevelBehaviour is GameSetupLevel, 60);

				// the joiner starts the game from the setup and pauses in the level (its input reaches the host and comes back)
				PressUntil(driver, Keys.Down, () => SetupMenuItem(game.gameStateManager) == 9);
				driver.Press(Keys.Z);
				driver.StepUntil(() => !game.gameStateManager.GameState.currentLevelBehaviour.IsMenuLevel, 60);
				driver.Press(Keys.Space);
				var pauseScreen = StoryTests.Reach<PauseScreen>(driver);
				var pauseMenu = game.gameStateManager.GameState.pauseMenus.Single().gameMenu;
				// Pause item 5 is the one whose Z saves, as the dialogue check shows; a further
				// Down and Z later reach the exit question.
				PressUntil(driver, Keys.Down, () => pauseMenu.itemIndex == 5);

				// Save with the other peer a second behind (it steps no frame), Exit to title without lag
				driver.AfterEachFrame = null;
				driver.Step(60);
				driver.Press(Keys.Z);
				// The save still shows a line ending with the English SavedGame string while the
				// peer lags by 60 frames.
				Assert.EndsWith(game.definitions.GetSingleString(Symbols.SavedGame, Language.EnUs), pauseScreen.dialogueManager.CurrentLine?.line);
				driver.AfterEachFrame = peer.Step;
				driver.Step(60);
				driver.Press(Keys.Down, Keys.Z);
				Assert.IsType<ExitToTitleModal>(driver.Top<PureLocalModalScreen>()?.localHost.host);
				Assert.Equal(0, peer.dumps);
			});
		}

		[Fact]
		public void InTheHostedSetupRoomTheBackKeyAsksWhetherToLeaveAndNoKeepsTheSetupShowing()
		{
			using (var driver = new GameDriver())
			{
				try
				{
					HostFromTheLobby(driver);
					var level = (MenuLevel)driver.game.gameStateManager.GameState.currentLevelBehaviour;
					driver.StepUntil(() => level.gameMenu != null, 300); // made on the room's first update
					var setupMenu = level.gameMenu;
					driver.Step(60);
					// X is the back key here; it puts ExitToTitleModal over the setup.
					driver.Press(Keys.X);
					Assert.IsType<ExitToTitleModal>(StoryTests.Reach<PureLocalModalScreen>(driver).localHost.host);
					// Z on the modal's starting choice closes it. The setup menu is the same
					// object and still takes Down, ending on item 1.
					driver.Press(Keys.Z);
					driver.StepUntil(() => driver.Top<PureLocalModalScreen>() == null, 60);
					driver.Press(Keys.Down);
					Assert.Equal(1, setupMenu.itemIndex);
				}
				finally
				{
					driver.game.network?.Shutdown();
				}
			}
		}

		[Fact]
		public void TheInternetServerListFollowsServersTxtWhenItIsDeletedOrWritten()
		{
			using (var driver = new GameDriver())
			{
				// Each servers.txt line is an address and a name split by a tab; the file is
				// written before the lobby opens.
				File.WriteAllText(LocalServerList.ServerListFilePath, "127.0.0.1\tHome\n");
				EnterLobby(driver);
				driver.Press(Keys.Right); // Join: internet
				// Looks the menu up afresh on each call, giving null while the lobby is not on top
				// or shows another menu.
				Func<JoinInternetGameMenu> menu = () => driver.Top<LobbyScreen>() is LobbyScreen lobby ? StoryTests.Field<DrawableGameMenu>(lobby, "localGameMenu").host as JoinInternetGameMenu : null;
				PressUntil(driver, Keys.Z, () => menu() != null);
				// Keeps the list object itself, so the steps below can watch it change as the file
				// is deleted and rewritten.
				var servers = StoryTests.Field<Dictionary<string, List<ServerEntry>>>(menu(), "serverLists").Values.Single();
				Assert.Equal("Home", servers.Single().friendlyName);

				File.Delete(LocalServerList.ServerListFilePath);
				driver.StepUntil(() => servers.Count == 0, 120);
				File.WriteAllText(LocalServerList.ServerListFilePath, "127.0.0.2\tSpare\n");
				driver.StepUntil(() => servers.SingleOrDefault()?.friendlyName == "Spare", 120);
			}
		}

		internal static string PanicMessage(GameDriver driver)
		{
			// Waits for the panic screen, then five frames so its dialogue has a current line to
			// return.
			driver.StepUntil(() => driver.Top<NetworkPanicScreen>() != null, 300);
			driver.Step(5);
			return driver.Top<NetworkPanicScreen>().dialogueManager.CurrentLine.line;
		}

		[Fact]
		public void ARefusedOrLostConnectionShowsTheNetworkPanicScreenThenTheTitle()
		{
			// refused: the host's game data differ from ours
			using (var driver = new GameDriver("--join", "127.0.0.1:7390"))
			{
				// The --join argument makes the game start its network toward that endpoint; this
				// waits for it before any host listens.
				driver.StepUntil(() => driver.game.network != null, 600);
				try
				{
					// Port 7390 matches the join argument, and the one-byte game info differs from
					// the game's definition hash, so the join is refused with
					// NetworkPanic_WrongDefinitionHash.
					using (var peer = new Peer(driver.game, new[] { 7390 }, new byte[] { 1 }))
					{
						peer.Host();
						driver.AfterEachFrame = peer.Step;
						Assert.Equal(driver.game.definitions.GetSingleString(Symbols.NetworkPanic_WrongDefinitionHash, Language.EnUs), PanicMessage(driver));
						Assert.False(driver.game.gameStateManager.GameState.devKeyShowDamage); // the fresh game state shows no damage
					}
					// The peer is disposed by now, so it is no longer stepped; Z leaves the panic
					// screen for the title, with no network game left.
					driver.AfterEachFrame = null;
					driver.Press(Keys.Z);
					driver.StepUntil(() => driver.Top<TitleScreen>() != null, 60);
					Assert.False(driver.game.IsNetworkGame);
				}
				finally
				{
					driver.game.network?.Shutdown();
				}
			}

			// lost: the host goes away after taking us in
			using (var driver = new GameDriver("--join", "127.0.0.1:7391"))
			{
				driver.StepUntil(() => driver.game.network != null, 600);
				try
				{
					// This case uses its own port, 7391, and the game's own hash, so the join is
					// accepted before the host disconnects.
					using (var peer = new Peer(driver.game, new[] { 7391 }))
					{
						peer.Host();
						driver.AfterEachFrame = peer.Step;
						driver.StepUntil(() => driver.game.network.IsApplicationConnected, 120);
						peer.network.Disconnect(null);
						Assert.Equal(driver.game.definitions.GetSingleString(Symbols.NetworkPanic_LostConnectionToGame, Language.EnUs), PanicMessage(driver));
					}
					driver.AfterEachFrame = null;
					driver.Press(Keys.Z);
					driver.StepUntil(() => driver.Top<TitleScreen>() != null, 60);
				}
				finally
				{
					driver.game.network?.Shutdown();
				}
			}
		}

		/// <summary>
		/// Characters go into GlobalInput's character queue: \b takes back a letter, \r confirms,
		/// and five frames let the screen consume them.
		/// </summary>
		static void Type(GameDriver driver, string text)
		{
			foreach (char c in text)
				GlobalInput.Input.EnqueueCharacter(c);
			driver.Step(5);
		}

		[Fact]
		public void TheServerListAddsEditsAndDeletesServersInServersTxt()
		{
			using (var driver = new GameDriver())
			{
				File.WriteAllText(LocalServerList.ServerListFilePath, "# Friends\n10.0.0.5\tPal\n"); // another section, kept as it is
				EnterLobby(driver);
				driver.Press(Keys.Down, Keys.Down, Keys.Z);
				// Reads servers.txt without carriage returns or outer whitespace, with the Friends
				// section written as |Friends, so each assert shows the whole file on one line.
				Func<string> saved = () => File.Exists(LocalServerList.ServerListFilePath) ? File.ReadAllText(LocalServerList.ServerListFilePath).Replace("\r", "").Trim().Replace("\n# Friends\n10.0.0.5\tPal", "|Friends") : null;

				// add two: a name (a letter taken back), then the address's digits
				driver.Press(Keys.Z);
				// Homes\b gives Home, and the twelve digits fill the address three per group: 127
				// 000 000 001 becomes 127.0.0.1.
				Type(driver, "Homes\b\r127000000001\r");
				driver.StepUntil(() => driver.Top<ManageServerScreen>() == null, 60);
				driver.Press(Keys.Down, Keys.Z);
				Type(driver, "Spare\r127000000010\r"); // each group decimal, 010 too
				driver.StepUntil(() => driver.Top<ManageServerScreen>() == null, 60);
				// The new servers come first, in the order added, and the Friends section stays
				// after them unchanged.
				Assert.Equal("127.0.0.1\tHome\n127.0.0.10\tSpare|Friends", saved());

				// edit the first: a name that overwrites the old one from its start
				driver.Press(Keys.Up, Keys.Z);
				// Base replaces the name, and the second \r keeps the address as it was.
				Type(driver, "Base\r\r");
				driver.StepUntil(() => driver.Top<ManageServerScreen>() == null, 60);
				Assert.StartsWith("127.0.0.1\tBase\n", saved().Replace("\r", ""));

				// delete the second: marked with Right, then the modal's Yes
				driver.Press(Keys.Down, Keys.Right, Keys.Z);
				driver.StepUntil(() => driver.Top<ModalScreen>() != null, 30);
				driver.Press(Keys.Left, Keys.Z);
				driver.StepUntil(() => driver.Top<ModalScreen>() == null, 60);
				// Only the edited first entry and the Friends section are left.
				Assert.Equal("127.0.0.1\tBase|Friends", saved());
			}
		}
	}
}
