/*
 * Walks the game through its menus by key presses: from the title through save choice, game setup,
 * character select and name entry into the school-yard level, then back to the title through the
 * pause menu. It checks the player in play and the save on disk. Shared helpers start a game at
 * the title, wait for screens to settle and read private fields by reflection. Each step waits in
 * Reach before sending further keys. Other tests cover loading a prepared save, deleting a save
 * through its confirm modal, and editing a name on the name entry screen.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using RCRU.Engine;
using RCRU.Engine.Actors;
using RCRU.Engine.LevelBehaviours;
using RCRU.Engine.LocalData;
using RCRU.Engine.Unlocks;
using RCRU.Screens;
using RCRU.Screens.Modals;
using Xunit;

namespace RCRU.Tests
{
	/// <summary>
	/// xUnit runs the tests of one collection one at a time, so only one game from these classes
	/// runs at once.
	/// </summary>
	[Collection("Game")]
	public class StoryTests
	{
		/// <summary>
		/// Reads a public or non-public instance field by name through reflection; a wrong type
		/// makes the cast throw, and an unknown name leaves GetField null, so the call throws.
		/// </summary>
		internal static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);

		// The game stepped as fast as it draws (screen fades still take their time); the bumpers and title intro skipped with a key.
		internal static GameDriver StartAtTitle()
		{
			var driver = new GameDriver();
			try
			{
				driver.StepUntil(() => driver.game.DidFinishLoading); // the splash steps at 60 frames a second, however long the loading takes
				// This is switched only after loading ends, so the splash keeps its fixed step.
				driver.game.IsFixedTimeStep = false;
				driver.StepUntil(() => driver.Screens != null && driver.Top<LicensorScreen>() != null);
				// Presses A at most 40 times and stops once the top TitleScreen's private
				// titleState is Title. The loop does not fail if that never happens; Reach then
				// waits up to 300 steps.
				for (int i = 0; i < 40 && !(driver.Top<TitleScreen>() is TitleScreen t && Field<TitleScreen.TitleState>(t, "titleState") == TitleScreen.TitleState.Title); i++)
					driver.Press(Keys.A);
				Reach<TitleScreen>(driver);
				return driver;
			}
			catch
			{
				driver.Dispose(); // a game left running beside the next test's game
				throw;
			}
		}

		internal static T Reach<T>(GameDriver driver) where T : GameScreen
		{
			// Waits until the top screen of type T is fully Active and no screen is exiting, so
			// the next keys reach a settled screen. While no T is on the stack, ?. yields null,
			// which counts as not ready.
			driver.StepUntil(() => driver.Top<T>()?.ScreenTransition == ScreenTransition.Active && !driver.AllScreens.Any(s => s.IsExiting), 300);
			return driver.Top<T>();
		}

		// Start, the book opened (any key), a save chosen (down to it) and its circle skipped: on to the game setup.
		internal static SaveGameScreen OpenSaveGames(GameDriver driver)
		{
			driver.Press(Keys.Z);
			var screen = Reach<SaveGameScreen>(driver);
			driver.Press(Keys.Up);
			return screen;
		}

		internal static void ChooseSaveGame(GameDriver driver, int downs)
		{
			OpenSaveGames(driver);
			for (int i = 0; i < downs; i++)
				driver.Press(Keys.Down);
			driver.Press(Keys.Z, Keys.Up);
			Reach<GameSetupScreen>(driver);
		}

		internal static void PressTimes(GameDriver driver, Keys key, int times)
		{
			for (int i = 0; i < times; i++)
				driver.Press(key);
		}

		[Fact]
		public void ANewSaveLeadsThroughSetupCharactersAndNameIntoTheLevelAndExitToTitleKeepsIt()
		{
			using (var driver = StartAtTitle())
			{
				ChooseSaveGame(driver, 0);
				// Exactly one save is on disk once the setup screen is reached.
				Assert.Single(SaveGame.LoadSaveGamePreviews(driver.game.definitions));

				driver.Press(Keys.Down, Keys.Z);
				Reach<CharacterSelectScreen>(driver);
				driver.Press(Keys.Right, Keys.Down, Keys.Z);
				var nameEntry = Reach<NameEntryScreen>(driver);
				// Keys are sent only once playerState reads Arrived. The field is read as object
				// and compared by its ToString text.
				driver.StepUntil(() => Field<object>(nameEntry, "playerState").ToString() == "Arrived", 300);
				// From "Ryan", C types A over the first letter ("Ayan", as the name entry test
				// shows), then Right and C type B over the second, giving "ABan"; Enter ends the
				// entry.
				driver.Press(Keys.C, Keys.Right, Keys.C, Keys.Enter);
				Reach<CharacterSelectScreen>(driver);
				driver.Press(Keys.Up, Keys.Z);
				Reach<GameSetupScreen>(driver);
				PressTimes(driver, Keys.Down, 8);
				driver.Press(Keys.Z);
				// An empty screen stack means play has begun with no menu on top.
				driver.StepUntil(() => !driver.AllScreens.Any(), 300);

				var state = driver.game.gameStateManager.GameState;
				Assert.Equal("levels\\school-yard", state.currentLevel.path);
				var player = state.GetPlayerIncludeInactive(0);
				Assert.Equal(CharacterType.Ryan, player.Type);
				Assert.Equal("ABan", player.Name);
				// The HUD's private player list must hold this same Player object.
				Assert.Same(player, Field<EnumerablePlayers>(Field<HUD>(driver.game, "hud"), "allPlayers")[0]);

				driver.Press(Keys.Space);
				Reach<PauseScreen>(driver);
				PressTimes(driver, Keys.Down, 6);
				driver.Press(Keys.Z);
				Assert.IsType<ExitToTitleModal>(Reach<PureLocalModalScreen>(driver).localHost.host);
				// Z on the modal's default answer closes it and leaves the pause screen open.
				driver.Press(Keys.Z);
				driver.StepUntil(() => driver.Top<PureLocalModalScreen>() == null, 60);
				Assert.NotNull(driver.Top<PauseScreen>());

				driver.Press(Keys.Z);
				Reach<PureLocalModalScreen>(driver);
				// Left moves to the other answer and Z confirms it, leaving for the title.
				driver.Press(Keys.Left, Keys.Z);
				Reach<TitleScreen>(driver);

				// Single also fails if leaving the level wrote a second save.
				var save = SaveGame.LoadSaveGamePreviews(driver.game.definitions).Single();
				Assert.Equal(CharacterType.Ryan, save.selectedCharacters[0].characterType);
				Assert.Equal("ABan", save.unlocks.GetHeroIfUnlockedLazyCreate(CharacterType.Ryan).customName);
				// lastLevelBehaviour holds the level name without the "levels\\" prefix that
				// currentLevel.path carries.
				Assert.Equal("school-yard", save.lastLevelBehaviour);
			}
		}

		[Fact]
		public void ALoadedSaveComesBackWithItsCharacterAndNameAndKeepsThemOnExitToTitle()
		{
			using (var driver = StartAtTitle())
			{
				// The save is written before the save screen opens so that it is listed there; the
				// asserts below expect its character and name, not a new game's.
				var save = SaveGame.NewGame(driver.game.definitions, Common.Language.EnUs, false, false);
				save.selectedCharacters[0] = new SelectedCharacter(CharacterType.Glen);
				save.unlocks.GetHeroIfUnlockedLazyCreate(CharacterType.Glen).customName = "ABen";
				save.WriteToFile(driver.game.definitions);

				ChooseSaveGame(driver, 0);
				PressTimes(driver, Keys.Down, 9);
				driver.Press(Keys.Z);
				driver.StepUntil(() => !driver.AllScreens.Any(), 300);
				var player = driver.game.gameStateManager.GameState.GetPlayerIncludeInactive(0);
				Assert.Equal(CharacterType.Glen, player.Type);
				Assert.Equal("ABen", player.Name);

				driver.Press(Keys.Space);
				Reach<PauseScreen>(driver);
				PressTimes(driver, Keys.Down, 6);
				// Z, Left and Z open the modal, move to the confirming answer and confirm it, as
				// the separate steps in the first test do.
				driver.Press(Keys.Z, Keys.Left, Keys.Z);
				Reach<TitleScreen>(driver);
				save = SaveGame.LoadSaveGamePreviews(driver.game.definitions).Single();
				Assert.Equal(CharacterType.Glen, save.selectedCharacters[0].characterType);
				Assert.Equal("ABen", save.unlocks.GetHeroIfUnlockedLazyCreate(CharacterType.Glen).customName);
			}
		}

		[Fact]
		public void ASaveMarkedForDeletionGoesOnlyOnYes()
		{
			using (var driver = StartAtTitle())
			{
				var first = SaveGame.NewGame(driver.game.definitions, Common.Language.EnUs, false, false);
				first.WriteToFile(driver.game.definitions);
				var second = SaveGame.NewGame(driver.game.definitions, Common.Language.EnUs, false, false);
				second.WriteToFile(driver.game.definitions);
				var screen = OpenSaveGames(driver);
				Assert.Equal(2, screen.savedGames.Count);

				// Right marks the save for deletion; moving away unmarks it.
				driver.Press(Keys.Right);
				// toDelete holds the same object as the first listed save.
				Assert.Same(screen.savedGames[0], screen.toDelete);
				driver.Press(Keys.Up);
				Assert.Null(screen.toDelete);

				driver.Press(Keys.Right, Keys.Z);
				Assert.IsType<DeleteSaveGameModal>(Reach<ModalScreen>(driver).localHost.host);
				// Z on the modal's default answer returns to the save screen without deleting
				// anything.
				driver.Press(Keys.Z);
				Reach<SaveGameScreen>(driver);
				Assert.Equal(2, SaveGame.LoadSaveGamePreviews(driver.game.definitions).Count);

				// The mark survives the declined modal, so Z asks again at once.
				Assert.Same(screen.savedGames[0], screen.toDelete);
				driver.Press(Keys.Z);
				Reach<ModalScreen>(driver);
				driver.Press(Keys.Left, Keys.Z);
				Reach<SaveGameScreen>(driver);
				// The disk listing and the screen's own list both drop the first save, and its
				// file is gone.
				Assert.Equal(new[] { second.filename }, SaveGame.LoadSaveGamePreviews(driver.game.definitions).Select(s => s.filename));
				Assert.Equal(new[] { second.filename }, screen.savedGames.Select(s => s.filename));
				Assert.False(File.Exists(Path.Combine(SaveGame.SavesDirectory, first.filename)));
			}
		}

		[Fact]
		public void NameEntryCancelsErasesTypesEndsAndRefusesAVoicingMarkThatDoesNotFit()
		{
			using (var driver = StartAtTitle())
			{
				var state = driver.game.gameStateManager.GameState;
				// Builds a NameEntryScreen for Ryan on top of the title and waits for it to
				// arrive, so each part below starts with a fresh screen.
				System.Func<NameEntryScreen> open = () =>
				{
					var screen = new NameEntryScreen(Field<UIContext>(driver.game, "uiContext"), driver.game, Microsoft.Xna.Framework.PlayerIndex.One, state, CharacterType.Ryan, null, driver.Top<TitleScreen>());
					driver.Screens.AddScreen(screen);
					driver.StepUntil(() => Field<object>(screen, "playerState").ToString() == "Arrived", 300);
					return screen;
				};
				// Reads the private char buffer and drops NUL characters, so unused slots do not
				// show.
				System.Func<NameEntryScreen, string> shown = screen => new string(Field<char[]>(screen, "name")).Replace("\0", "");

				// A letter typed, then cancel: the name stays.
				var entry = open();
				driver.Press(Keys.C);
				Assert.Equal("Ayan", shown(entry));
				driver.Press(Keys.Escape);
				driver.StepUntil(() => driver.Top<NameEntryScreen>() == null, 300);
				// Cancel keeps the stored name even though the buffer showed "Ayan".
				Assert.Equal("Ryan", state.GetCustomName(CharacterType.Ryan));

				// Erase (asked, then done), a letter, the end command.
				entry = open();
				// The first C on this command only asks and leaves "Ryan"; the second C below
				// confirms it and clears the name.
				driver.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Left, Keys.C);
				Assert.Equal("Ryan", shown(entry));
				driver.Press(Keys.C);
				Assert.Equal("", shown(entry));
				driver.Press(Keys.Up, Keys.Up, Keys.Up, Keys.Up, Keys.C);
				Assert.Equal("P", shown(entry));
				// Five Downs and C reach the end command, which closes the screen and stores "P".
				PressTimes(driver, Keys.Down, 5);
				driver.Press(Keys.C);
				driver.StepUntil(() => driver.Top<NameEntryScreen>() == null, 300);
				Assert.Equal("P", state.GetCustomName(CharacterType.Ryan));

				// The kana grid: a voicing mark goes on a letter that takes it, and is refused on one that has it.
				entry = open();
				// After Tab, the grid types kana: five Rights and C give か, and ten Lefts reach
				// the voicing mark.
				driver.Press(Keys.Tab);
				PressTimes(driver, Keys.Right, 5);
				driver.Press(Keys.C);
				Assert.Equal("か", shown(entry));
				PressTimes(driver, Keys.Left, 10);
				driver.Press(Keys.C);
				Assert.Equal("が", shown(entry));
				driver.Press(Keys.C);
				Assert.Equal("が", shown(entry));
				// Enter ends the entry here too, storing "が".
				driver.Press(Keys.Enter);
				driver.StepUntil(() => driver.Top<NameEntryScreen>() == null, 300);
				Assert.Equal("が", state.GetCustomName(CharacterType.Ryan));
			}
		}
	}
}
