/*
 * Drives the game from launch through GameDriver. It checks that the Licensor, Calrinia and
 * Controller screens come up in that order before the title, and that a key press ends a bumper
 * early. It also checks that cancel on the title opens QuitGameModal, where Enter alone goes back
 * to the title and Left then Enter exits the game.
 */
using Microsoft.Xna.Framework.Input;
using RCRU.Screens;
using RCRU.Screens.Modals;
using Xunit;

namespace RCRU.Tests
{
	[Collection("Game")]
	public class StartTests
	{
		[Fact]
		public void StartShowsTheBumpersThenTheTitle()
		{
			// the loading splash steps at the game's own frame rate
			using (var game = new RCRUGame())
				Assert.Equal(fwd.rollback.RollbackDriver.FrameTime, game.TargetElapsedTime);

			using (var driver = new GameDriver())
			{
				driver.StepUntil(() => driver.Screens != null && driver.Top<LicensorScreen>() != null);
				driver.StepUntil(() => driver.Top<CalriniaScreen>() != null);
				driver.StepUntil(() => driver.Top<ControllerScreen>() != null);
				driver.StepToTitle();
			}
		}

		[Fact]
		public void AKeySkipsABumper()
		{
			using (var driver = new GameDriver())
			{
				driver.StepUntil(() => driver.Screens != null && driver.Top<LicensorScreen>() != null);
				// Ten steps pass before the key is pressed, and the bumper then has at most 30
				// steps to leave.
				driver.Step(10);
				driver.Press(Keys.Z);
				driver.StepUntil(() => driver.Top<LicensorScreen>() == null, 30);
			}
		}

		[Fact]
		public void CancelOnTheTitleAsksToQuitNoStaysYesExits()
		{
			using (var driver = new GameDriver())
			{
				driver.StepToTitle();
				driver.Press(Keys.Escape);
				var modal = driver.Top<ModalScreen>();
				Assert.IsType<QuitGameModal>(modal.localHost.host);

				driver.Press(Keys.Enter);
				driver.StepUntil(() => driver.Top<TitleScreen>() != null, 60);
				Assert.False(driver.exited);

				driver.Press(Keys.Escape, Keys.Left, Keys.Enter);
				driver.StepUntil(() => driver.exited, 60);
			}
		}
	}
}
