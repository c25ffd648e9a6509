/*
 * Drives the options screen from the title with key presses and checks what each submenu changes.
 * Audio and gameplay settings are written to disk and read back by a second GameDriver that keeps
 * the local files. Graphics changes are kept or reverted by KeepGraphicsChangesModal, a key
 * captured into a new keyboard profile takes effect at once, unsaved controls changes are asked
 * about before they are dropped, and a made profile can be deleted. OpenOptions is the shared
 * start, and Modal reads the host of the modal on top.
 */
using Common;
using Microsoft.Xna.Framework.Input;
using RCRU.Engine;
using RCRU.Engine.Audio;
using RCRU.Engine.UI;
using RCRU.Engine.UI.Options;
using RCRU.Screens;
using RCRU.Screens.Modals;
using Xunit;

namespace RCRU.Tests
{
	[Collection("Game")]
	public class OptionsTests
	{
		// From the title: Options, on the graphics item.
		private static OptionsScreen OpenOptions(GameDriver driver)
		{
			// A key skips each bumper and the title's intro.
			driver.StepUntil(() => driver.Screens != null && driver.Top<LicensorScreen>() != null);
			// Each Up skips one bumper or the intro until a TitleScreen is on top.
			while (driver.Top<TitleScreen>() == null)
				driver.Press(Keys.Up);
			// These keys open Options from the title; 30 frames pass once it is on top.
			driver.Press(Keys.Up, Keys.Up, Keys.Right, Keys.Z);
			driver.StepUntil(() => driver.Top<OptionsScreen>() != null, 60);
			driver.Step(30);
			return driver.Top<OptionsScreen>();
		}

		/// <summary>
		/// Null when no ModalScreen is on top.
		/// </summary>
		private static IGameMenuHost Modal(GameDriver driver) => driver.Top<ModalScreen>()?.localHost.host;

		[Fact]
		public void SettingsChangedThroughTheMenusAreWrittenAndReadBackAfterARestart()
		{
			using (var driver = new GameDriver())
			{
				var options = OpenOptions(driver);
				driver.Press(Keys.Down, Keys.Z);
				Assert.IsType<AudioSettingsMenu>(options.pureLocalHost.host);
				// One Left on music leaves 0.9; after Down, two Lefts on effects leave 0.8. Escape
				// then returns to the options list.
				driver.Press(Keys.Left, Keys.Down, Keys.Left, Keys.Left, Keys.Escape);
				Assert.Equal(0.9f, MusicManager.Volume);
				Assert.Equal(0.8f, SafeSoundEffect.SoundEffectVolume);

				driver.Press(Keys.Down, Keys.Z);
				Assert.IsType<LocalGameplaySettingsMenu>(options.pureLocalHost.host);
				// Three Rights, with a Down between each, change the gameplay settings the restart
				// below checks: Japanese, fast typing and friendly fire.
				driver.Press(Keys.Right, Keys.Down, Keys.Right, Keys.Down, Keys.Right, Keys.Escape);

				driver.Press(Keys.Down, Keys.Down, Keys.Z);
				driver.StepUntil(() => driver.Top<TitleScreen>() != null, 300);
			}
			// false keeps settings.txt, so this game starts on the file the first one wrote.
			using (var driver = new GameDriver(false))
			{
				var settings = driver.game.localSettings;
				Assert.Equal(0.9f, settings.musicVolume);
				Assert.Equal(0.8f, settings.sfxVolume);
				Assert.Equal(Language.JaJp, settings.language);
				Assert.Equal(Engine.LocalData.TypingSpeed.Fast, settings.typeSpeed);
				Assert.True(settings.friendlyFire);
			}
		}

		[Fact]
		public void KeepGraphicsChangesRevertsWhenTheCountdownEndsAndYesKeeps()
		{
			using (var driver = new GameDriver())
			{
				var options = OpenOptions(driver);
				var settings = driver.game.localSettings;
				int width = settings.screenWidth, height = settings.screenHeight;
				// These keys change the resolution and retrosity and apply them. The back buffer
				// is then 360 pixels wider and retrosity is 0 while the modal asks whether to keep
				// them.
				driver.Press(Keys.Z, Keys.Right, Keys.Down, Keys.Down, Keys.Right, Keys.Down, Keys.Down, Keys.Down, Keys.Z);
				Assert.IsType<KeepGraphicsChangesModal>(Modal(driver));
				Assert.Equal(width + 360, driver.game.GraphicsDevice.PresentationParameters.BackBufferWidth);
				Assert.Equal(0, settings.retrosity);

				// Left alone for up to 630 frames, the modal closes itself, and width, height and
				// retrosity go back, retrosity to -1.
				driver.StepUntil(() => driver.Top<ModalScreen>() == null, 630);
				Assert.True(driver.Top<OptionsScreen>().pureLocalHost.host is GraphicsSettingsMenu graphics && !graphics.GraphicsDidChange);
				Assert.Equal(width, driver.game.GraphicsDevice.PresentationParameters.BackBufferWidth);
				Assert.Equal(width, settings.screenWidth);
				Assert.Equal(height, settings.screenHeight);
				Assert.Equal(-1, settings.retrosity);

				driver.Press(Keys.Up, Keys.Up, Keys.Up, Keys.Up, Keys.Up, Keys.Right, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Z);
				Assert.IsType<KeepGraphicsChangesModal>(Modal(driver));
				// Left, Z answers Yes this time, and reading settings.txt afresh shows the wider
				// screen was written.
				driver.Press(Keys.Left, Keys.Z);
				driver.StepUntil(() => driver.Top<ModalScreen>() == null, 60);
				Assert.Equal(width + 360, driver.game.GraphicsDevice.PresentationParameters.BackBufferWidth);
				Assert.Equal(width + 360, Engine.LocalData.LocalSettings.ReadFromFile(null).screenWidth);
			}
		}

		[Fact]
		public void AKeyCapturedForANewProfileIsSavedAndDrivesTheMenusAtOnce()
		{
			using (var driver = new GameDriver())
			{
				var options = OpenOptions(driver);
				driver.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Z);
				Assert.IsType<InputProfilesMenu>(options.pureLocalHost.host);
				// These presses reach a new profile's keyboard mapping; four Downs and Z then
				// capture a key for Punch, as the bindings check shows.
				driver.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Z);
				driver.Press(Keys.Down, Keys.Z);
				Assert.IsType<EditKeyboardMappingMenu>(options.pureLocalHost.host);
				driver.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Z);
				Assert.IsType<CaptureKeyboardInputModal>(Modal(driver));
				driver.Press(Keys.Q);
				driver.StepUntil(() => driver.Top<ModalScreen>() == null, 60);

				driver.Press(Keys.Escape, Keys.Escape, Keys.Down, Keys.Down, Keys.Down, Keys.Z);
				Assert.Null(options.pureLocalHost);
				// The new profile is chosen and saved: Punch now holds Q, placed before Enter.
				var bindings = InputBindings.ReadFromFileAndSync();
				Assert.Equal(1, bindings.KeyboardProfileIndex);
				Assert.Equal(new[] { Keys.Q, Keys.Enter }, bindings.KeyboardProfiles[1].keys[(int)PlayerButton.Punch]);

				// With the new profile active at once, Z no longer confirms, and Q opens
				// InputProfilesMenu.
				driver.Press(Keys.Z);
				Assert.Null(options.pureLocalHost);
				driver.Press(Keys.Q);
				Assert.IsType<InputProfilesMenu>(options.pureLocalHost.host);
			}
		}

		[Fact]
		public void LeavingControlsWithChangesAsksFirstAndYesDropsThem()
		{
			using (var driver = new GameDriver())
			{
				var options = OpenOptions(driver);
				driver.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Z);
				// Right on the fifth item changes a setting, so Escape asks first. Z there is Yes
				// and drops the change, and rumble is still true at the end.
				driver.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Right, Keys.Escape);
				Assert.IsType<AbandonChangesModal>(Modal(driver));
				driver.Press(Keys.Z);
				Assert.Null(driver.Top<ModalScreen>());
				Assert.IsType<InputProfilesMenu>(options.pureLocalHost.host);

				driver.Press(Keys.Escape, Keys.Left, Keys.Z);
				Assert.Null(options.pureLocalHost);
				Assert.True(driver.game.localSettings.rumble);
			}
		}

		[Fact]
		public void OnlyAMadeProfileCanBeDeletedAndTheChoiceFallsBackToTheFirst()
		{
			using (var driver = new GameDriver())
			{
				var options = OpenOptions(driver);
				driver.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Z);
				var profiles = (InputProfilesMenu)options.pureLocalHost.host;
				driver.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Z, Keys.Z);
				// The first profile's mapping opens read-only, and the second Z on it opens no
				// modal.
				Assert.True(((EditKeyboardMappingsMenu)options.pureLocalHost.host).IsReadOnly);
				Assert.Null(driver.Top<ModalScreen>());

				driver.Press(Keys.Escape, Keys.Down, Keys.Down, Keys.Z);
				// The made profile is selected at index 1. Z asks to delete it, Left, Z answers
				// Yes, and the one profile left is chosen at index 0.
				Assert.Equal(1, profiles.keyboardProfileIndex);
				driver.Press(Keys.Z);
				Assert.IsType<DeleteKeyboardProfileModal>(Modal(driver));
				driver.Press(Keys.Left, Keys.Z);
				Assert.Same(profiles, options.pureLocalHost.host);
				Assert.Single(profiles.keyboardProfiles);
				Assert.Equal(0, profiles.keyboardProfileIndex);
			}
		}
	}
}
