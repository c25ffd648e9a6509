/*
 * Starts the game with command-line arguments and checks their effects on the running game: the
 * screen size, muted sound, the network port, the messages printed for bad values, and joining an
 * address or lobby straight from the command line. Where a test opens the network, a finally block
 * shuts it down so the network stops even when an assertion fails.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RCRU.Engine.Audio;
using RCRU.Screens;
using Xunit;

namespace RCRU.Tests
{
	[Collection("Game")]
	public class CommandLineTests
	{
		/// <summary>
		/// Reads a private instance field of the game by reflection. GetField gives null for a name
		/// that does not exist, and this method then throws on GetValue.
		/// </summary>
		internal static T Field<T>(RCRUGame game, string name) => (T)typeof(RCRUGame).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);

		[Fact]
		public void ResolutionMuteAndPortActOnTheRunningGame()
		{
			using (var driver = new GameDriver("--resolution", "640x400", "--mute", "--port", "47311"))
			{
				var game = driver.game;
				try
				{
					var pp = game.GraphicsDevice.PresentationParameters;
					// The size given on the command line must show up in three places: the back
					// buffer, the window's client area and the local settings.
					Assert.Equal((640, 400), (pp.BackBufferWidth, pp.BackBufferHeight));
					Assert.Equal((640, 400), (game.Window.ClientBounds.Width, game.Window.ClientBounds.Height));
					Assert.Equal((640, 400), (game.localSettings.screenWidth, game.localSettings.screenHeight));

					driver.StepToTitle();
					// By the time the title is reached, --mute has set the master volume to zero.
					Assert.Equal(0f, SafeSoundEffect.MasterVolume);

					// The lobby starts the network on the port given.
					driver.Press(Keys.Right, Keys.Right, Keys.Enter);
					driver.StepUntil(() => game.network != null, 120);
					// The internal endpoint's port is the one passed with --port.
					Assert.Equal(47311, game.network.GetInternalEndpoint().Port);
				}
				finally
				{
					game.network?.Shutdown();
				}
			}
		}

		[Fact]
		public void MalformedValuesPrintTheirMessageAndTheGameStillStarts()
		{
			// Standard error is captured in a StringWriter so the messages can be checked. The
			// finally block restores it, so later tests write to the real stream.
			var error = new StringWriter();
			TextWriter standardError = Console.Error;
			Console.SetError(error);
			try
			{
				// Every option here is faulty: 80x has no height, wx400 has a width that is no
				// number, 70000 is beyond the port range, --join and --r each meet another option
				// where their value should be, and --bogus is unknown. --bogus is the tenth
				// argument, so position 9 counts from zero.
				using (var driver = new GameDriver("--resolution", "80x", "--res", "wx400", "--port", "70000", "--join", "--r", "--fullscreen", "--bogus"))
				{
					// The lines are joined with newlines, so Contains checks that the messages
					// appear one per line in this order somewhere in the captured output.
					Assert.Contains(string.Join(Environment.NewLine, new[]
					{
						"Invalid resolution format: must be [width]x[height]",
						"Invalid resolution format: width or height were not integers",
						"Invalid port specified",
						"No Lobby ID specified",
						"No resolution specified",
						"Unrecognised command line parameter (position 9)",
					}), error.ToString());

					// The options after a missing value still count (--fullscreen takes the display's size); the bad ones are dropped.
					var pp = driver.game.GraphicsDevice.PresentationParameters;
					DisplayMode display = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
					Assert.True(driver.game.graphics.IsFullScreen);
					Assert.Equal((display.Width, display.Height), (pp.BackBufferWidth, pp.BackBufferHeight));
					// The rejected port leaves userPort at -1.
					Assert.Equal(-1, Field<int>(driver.game, "userPort"));
					// The game still starts: the licensor screen comes up on top.
					driver.StepUntil(() => driver.Screens != null && driver.Top<LicensorScreen>() != null);
				}
			}
			finally
			{
				Console.SetError(standardError);
			}
		}

		[Fact]
		public void JoinAndConnectLobbySkipTheMenusAndHandTheAddressOn()
		{
			using (var driver = new GameDriver("--join", "127.0.0.1:47313", "--port", "47312"))
			{
				try
				{
					driver.StepUntil(() => driver.game.DidFinishLoading); // the splash steps at 60 frames a second
					// Thirty more steps give --join time to take effect. By then the game is a
					// network game on port 47312, and the licensor splash has been skipped.
					driver.Step(30);
					Assert.True(driver.game.IsNetworkGame);
					Assert.Equal(47312, driver.game.network.GetInternalEndpoint().Port);
					Assert.Null(driver.Top<LicensorScreen>());
				}
				finally
				{
					driver.game.network?.Shutdown();
				}
			}

			// No platform is signed in: the lobby join is dropped and the player stays in the starting room, without menus or network.
			using (var driver = new GameDriver("+connect_lobby", "109775241234567890"))
			{
				driver.StepUntil(() => driver.game.DidFinishLoading);
				driver.Step(30);
				Assert.Null(driver.Top<GameScreen>());
				Assert.Null(driver.game.network);
				Assert.Single(driver.game.gameStateManager.GameState.GetAllPlayers(true));
			}
		}
	}
}
