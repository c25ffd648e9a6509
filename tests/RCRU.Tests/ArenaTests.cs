/*
 * Drives the game from the title screen through the arena menus with simulated key presses, then
 * checks the arena that starts: the level chosen, the fighters, the HUD's countdown and clock, and
 * leaving through the pause menu for the setup room.
 */
using System.Linq;
using Microsoft.Xna.Framework.Input;
using RCRU.Engine;
using RCRU.Engine.Actors;
using RCRU.Engine.LevelBehaviours;
using RCRU.Screens;
using RCRU.Screens.Modals;
using Xunit;
using static RCRU.Tests.StoryTests;

namespace RCRU.Tests
{
	/// <summary>
	/// This class is in the "Game" collection, and the assembly turns off parallel test runs, so
	/// this test never shares the running game with another.
	/// </summary>
	[Collection("Game")]
	public class ArenaTests
	{
		[Fact]
		public void AnArenaChosenInTheSetupStartsWithItsFightersAndItsExitLeavesForTheSetupRoom()
		{
			using (var driver = StartAtTitle())
			{
				ChooseSaveGame(driver, 0);
				var state = driver.game.gameStateManager.GameState;
				driver.Press(Keys.Right);
				Assert.Equal(GameType.Arena, state.gameType);
				PressTimes(driver, Keys.Down, 4);
				driver.Press(Keys.Z);
				Reach<ArenaSelectScreen>(driver);
				driver.Press(Keys.Down, Keys.Z);
				Reach<GameSetupScreen>(driver);
				// Kept here so the check after the start can prove that the level now current is
				// this same object, not just one with the same path.
				var arena = state.lastArenaLevel;
				Assert.Equal("arenas\\rooftop", arena.path);

				// A CPU fighter in slot 2 (chosen as Ryan); back in the setup the caret is on Start.
				PressTimes(driver, Keys.Down, 2);
				driver.Press(Keys.Z);
				Reach<CharacterSelectScreen>(driver);
				driver.Press(Keys.Right, Keys.Z);
				Reach<GameSetupScreen>(driver);
				driver.Press(Keys.Z);
				// The caret returns to Start after the character choice, so this Z starts the
				// fight. The wait ends once no screen is left over the game, with 300 passed as
				// its bound.
				driver.StepUntil(() => !driver.AllScreens.Any(), 300);

				Assert.Same(arena, state.currentLevel);
				Assert.Equal(CharacterType.Alex, state.GetPlayerIncludeInactive(0).Type);
				var cpu = state.actors.OfType<Character>().Single(c => !c.IsPlayer);
				Assert.Equal(CharacterType.Ryan, cpu.Type);
				// The CPU fighter placed in slot 2 of the setup shows up as cpuPlayerIndex 1.
				Assert.Equal(1, cpu.cpuPlayerIndex);
				// The HUD's arena display: "get ready", then "fight" and the clock running down.
				var hud = Field<HUD>(driver.game, "hud");
				System.Func<string, bool> billboardShows = name => Field<Pixel3D.Animations.AnimationPlayer>(Field<object>(hud, "arenaDrawInfo"), "billboard").animation == Field<Pixel3D.Animations.Animation>(hud, name);
				Assert.True(billboardShows("getReady"));
				driver.StepUntil(() => billboardShows("fight"), 300);
				// The clock is read once "fight" shows. Ten steps later it must have fallen by at
				// least one and still be above zero, which proves it is running and the fight has
				// not ended.
				int? time = state.arenaState.timeRemaining;
				driver.Step(10);
				Assert.InRange(state.arenaState.timeRemaining.Value, 1, time.Value - 1);

				driver.Press(Keys.Space);
				Reach<PauseScreen>(driver);
				PressTimes(driver, Keys.Down, 2);
				driver.Press(Keys.Z);
				Assert.IsType<ExitArenaModal>(Reach<ModalScreen>(driver).localHost.host);
				// Left then Z picks the modal's other option, and the checks below show that it
				// leaves the arena for the setup room.
				driver.Press(Keys.Left, Keys.Z);
				driver.StepUntil(() => driver.Top<ModalScreen>() == null, 60);
				Assert.IsType<GameSetupLevel>(state.currentLevelBehaviour);
				driver.Step(5);
				// Five steps after leaving, the game type is still Arena.
				Assert.Equal(GameType.Arena, state.gameType);
			}
		}
	}
}
