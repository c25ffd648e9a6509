/*
 * Starts a save from the title with StoryTests helpers, then pauses in the level. It opens the
 * world map from the pause menu and checks that back returns to the pause screen on the world map
 * item.
 */
using System.Linq;
using Microsoft.Xna.Framework.Input;
using RCRU.Engine.UI;
using RCRU.Screens;
using Xunit;
using static RCRU.Tests.StoryTests;

namespace RCRU.Tests
{
	[Collection("Game")]
	public class PauseTests
	{
		[Fact]
		public void ThePauseMenuOpensTheWorldMapAndBackLeadsToThePauseScreen()
		{
			using (var driver = StartAtTitle())
			{
				ChooseSaveGame(driver, 0);
				driver.Press(Keys.Up, Keys.Z);
				driver.StepUntil(() => !driver.AllScreens.Any(), 300);
				driver.Press(Keys.Space);
				Reach<PauseScreen>(driver);

				// World map is the last item: up from Resume.
				driver.Press(Keys.Up, Keys.Z);
				Reach<WorldMapScreen>(driver);
				var state = driver.game.gameStateManager.GameState;
				var pauseMenu = state.pauseMenus.Single();
				var map = Assert.IsType<WorldMapMenu>(pauseMenu.gameMenu.host);
				Assert.Equal(1, map.GetCount(state.definitions));

				driver.Press(Keys.X);
				Reach<PauseScreen>(driver);
				Assert.IsType<PauseMenu>(pauseMenu.gameMenu.host);
				// Up from Resume at 0 wraps to the last item, so the world map item is 7.
				Assert.Equal(7, pauseMenu.gameMenu.itemIndex);
			}
		}
	}
}
