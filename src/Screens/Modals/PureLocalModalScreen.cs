/*
 * Runs a two-choice modal popup on its own DrawableGameMenu, which it updates, draws and feeds
 * input to instead of the menu it is handed. Item 0 confirms and item 1 goes back, and input from
 * any player counts. Exiting takes two steps: Dismiss hides the host and marks the exit cued. The
 * screen only leaves once the host has stopped transitioning, which UpdateScreen and HandleInput
 * retry each frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Pixel3D.Animations;
using RCRU.Engine;
using RCRU.Engine.LocalData;
using RCRU.Engine.UI;
using fwd.rollback;
using RCRU.Helpers;
using RCRU.Engine.LevelBehaviours;
using RCRU.Engine.Controllers;

namespace RCRU.Screens.Modals
{
	class PureLocalModalScreen : LocalScreen, IAmModal, IAmAModalScreen
	{
		/// <summary>
		/// Set by Dismiss; while true, input is ignored and the screen keeps trying to exit until
		/// the hide transition finishes.
		/// </summary>
		bool exitCued = false;
		public readonly DrawableGameMenu localHost;

		public PureLocalModalScreen(UIContext uiContext, RCRUGame game, LocalContext localContext, DrawableGameMenu localHost)
			: base(uiContext, game)
		{
			this.IsPopup = true;
			this.IsHUD = false;
			this.localContext = localContext;
			this.localHost = localHost;
			// With zero transition times the base UpdateTransition returns false at once;
			// fadeLevel 0 is where a completed fade-in ends.
			this.TransitionOnTime = TimeSpan.Zero;
			this.TransitionOffTime = TimeSpan.Zero;
			this.fadeLevel = 0;
		}

		public int Width
		{
			get { return ((IDrawableGameMenuHost)localHost.host).Width; }
		}

		public int Height
		{
			get { return ((IDrawableGameMenuHost)localHost.host).Height; }
		}

		/// <summary>
		/// Starts with item 1 highlighted and selected, so a select press with no navigation
		/// chooses the back option rather than confirming.
		/// </summary>
		public void Show(DrawableGameMenu gameMenu, sbyte playerIndex)
		{
			gameMenu.Show(playerIndex);
			gameMenu.itemIndex = 1;
			gameMenu.caretIndex = 1;
			gameMenu.selectedItemIndex = 1;
		}

		public override void Reset(GameMenu gameMenu)
		{
			var localHost = this.localHost;

			// The base reset receives the local host; the passed menu is ignored.
			base.Reset(localHost);

			this.exitCued = false;
			localHost.Reset();
		}

		protected override void UpdateScreen(GameMenu ignoredGameMenu)
		{
			var localHost = this.localHost;

			if (exitCued && !localHost.IsTransitioning)
			{
				ExitScreen();
			}

			localHost.Update(localContext, uiContext.definitions);
		}

		/// <summary>
		/// Guarded by exitCued: the first call runs Dismiss, which sets the flag before calling
		/// back here, so the recursion stops after one level.
		/// </summary>
		public override void ExitScreen()
		{
			var localHost = this.localHost;

			if (localHost != null && !localHost.IsTransitioning)
			{
				base.ExitScreen();
			}

			if (!exitCued)
				Dismiss();
		}

		public void Dismiss()
		{
			if (localHost != null)
			{
				localHost.Hide();
			}

			exitCued = true;

			ExitScreen(); //A locally hosted modal does not block.
		}

		public override void HandleInput(GameMenu gameMenu, MultiInputState currentInput, MultiInputState lastInput)
		{
			if (IsExiting)
			{
				return;
			}

			var localHost = this.localHost;

			if (exitCued)
			{
				if (!localHost.IsTransitioning)
				{
					ExitScreen();
				}

				return;
			}

			// This applies only to an ExitToTitleModal shown with no pause screen open, outside a
			// menu level, and only once the host is idle.
			if (localHost != null
				&& localHost.host is ExitToTitleModal
				&& !this.ScreenManager.HasScreen<PauseScreen>()
				&& !(game.gameStateManager.GameState.currentLevelBehaviour is MenuLevel)
				&& !localHost.IsTransitioning
			)
			{
				//If this is a barebones menu we need to exit ourselves.
				ExitScreen();
			}

			PlayerIndex? anyPlayer = null;
			PlayerIndex player;

			if (currentInput.IsMenuLeft(lastInput, anyPlayer, out player) || currentInput.IsMenuRight(lastInput, anyPlayer, out player))
			{
				// Toggles 1 to 0 and any other index to 1, keeping the caret on the chosen item.
				localHost.itemIndex = (byte)(localHost.itemIndex == 1 ? 0 : 1);
				localHost.caretIndex = localHost.itemIndex;
				uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound, null);
			}

			if (currentInput.IsMenuCancel(lastInput, anyPlayer, out player) || currentInput.IsPlayerStart(lastInput, anyPlayer, out player))
			{
				if (localHost.host is ModalMenu modal)
				{
					modal.OnCancel(localContext);
					uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound, null);
				}
			}

			if (currentInput.IsMenuSelect(lastInput, anyPlayer, out player))
			{
				switch (localHost.itemIndex)
				{
					case 0:
						if (localHost.host is ModalMenu confirm)
						{
							// Confirming clears every player's paused flag and calls
							// game.ExitToTitle before the modal's own OnConfirm runs.
							Array.Clear(uiContext.hud.playerPaused, 0, uiContext.hud.playerPaused.Length);

							game.ExitToTitle();
							confirm.OnConfirm(localContext);

							uiContext.audioPlayer.PlayCueGlobal(CueName.NavSelectSound, null);
						}
						break;
					case 1:
						if (localHost.host is ModalMenu back)
						{
							back.OnCancel(localContext);

							uiContext.audioPlayer.PlayCueGlobal(CueName.NavSelectSound, null);
						}
						break;
				}
			}
		}

		protected override void DrawScreen(DrawableGameMenu gameMenu)
		{
			var localHost = this.localHost;

			localHost.Draw(DrawContext, true, true, true);
		}

		public override bool IsAPureLocalScreen
		{
			get { return true; }
		}
	}
}
