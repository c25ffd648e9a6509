/*
 * Runs the real game through GameDriver to check developer keys: F12 switches
 * SafeSoundEffect.MasterVolume between 1 and 0, and the mute holds across frames. The ; key acts
 * only after ` has stepped the static developer mode to Display, while F8 and F11 act in None.
 */
using Common;
using Microsoft.Xna.Framework.Input;
using RCRU.Engine.Audio;
using RCRU.Screens;
using Xunit;

namespace RCRU.Tests
{
	[Collection("Game")]
	public class DevKeyTests
	{
		[Fact]
		public void F12MutesAndUnmutesTheRunningGame()
		{
			using (var driver = new GameDriver())
			{
				driver.StepUntil(() => driver.Screens != null && driver.Top<LicensorScreen>() != null);
				Assert.Equal(1f, SafeSoundEffect.MasterVolume);
				driver.Press(Keys.F12);
				Assert.Equal(0f, SafeSoundEffect.MasterVolume);
				// Sixty idle frames show the mute is held and not undone by a later update.
				driver.Step(60);
				Assert.Equal(0f, SafeSoundEffect.MasterVolume);
				driver.Press(Keys.F12);
				Assert.Equal(1f, SafeSoundEffect.MasterVolume);
			}
		}

		[Fact]
		public void ModeKeysActOnlyInTheirDeveloperModeWhileAllModeKeysAlwaysDo()
		{
			// DevMode is static, so it is forced to None before the game starts and restored in
			// finally for the tests that follow.
			GlobalInput.DevMode.Current = GlobalInput.DevModes.None;
			using (var driver = new GameDriver())
			{
				try
				{
					var game = driver.game;
					driver.StepUntil(() => driver.Screens != null && driver.Top<LicensorScreen>() != null);

					// Out of developer mode the Display key ; does nothing; F8 and F11 act in every mode.
					driver.Press(Keys.OemSemicolon, Keys.F8, Keys.F11);
					Assert.True(CommandLineTests.Field<bool>(game, "showHud"));
					Assert.True(CommandLineTests.Field<bool>(game, "showControls"));
					int zoom = CommandLineTests.Field<int>(game, "zoom");
					Assert.Equal((zoom * 360, zoom * 224), (game.GraphicsDevice.PresentationParameters.BackBufferWidth, game.GraphicsDevice.PresentationParameters.BackBufferHeight));

					// ` steps None -> Gameplay -> Display: now ; hides the HUD.
					driver.Press(Keys.OemTilde, Keys.OemTilde);
					Assert.Equal(GlobalInput.DevModes.Display, GlobalInput.DevMode.Current);
					driver.Press(Keys.OemSemicolon);
					Assert.False(CommandLineTests.Field<bool>(game, "showHud"));
				}
				finally
				{
					GlobalInput.DevMode.Current = GlobalInput.DevModes.None;
				}
			}
		}
	}
}
