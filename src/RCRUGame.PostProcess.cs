/*
 * Handles player-driven exit prompts, local-player lookup for networked and local play, and
 * switching between post-process display configurations. TryInvokeModal reads the pause menu and
 * game setup level state together with this and last tick's input, then pushes an exit modal onto
 * the screen manager if none of that kind is already showing. The post-process methods each pick a
 * new postProcess entry or null, then call UpdateCameraWindows followed by LoadPostProcessEffects
 * so the loaded effects, masks and palette match the selection. The static render-target helpers
 * create or resize shared targets passed by reference.
 */
using fwd.p2p;
using fwd.rollback;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Pixel3D;
using RCRU.Engine;
using RCRU.Engine.Actors;
using RCRU.Engine.Controllers;
using RCRU.Engine.LevelBehaviours;
using RCRU.Engine.LocalData;
using RCRU.Engine.UI;
using RCRU.Helpers;
using RCRU.Screens;
using RCRU.Screens.Modals;
using System;

namespace RCRU
{
	public partial class RCRUGame : Game, IAcceptsDesyncDumps
	{
		public void TryInvokeModal(Ambulator player, fwd.rollback.MultiInputState currentInput, fwd.rollback.MultiInputState lastInput)
		{
			var gameState = gameStateManager.GameState;

			var controller = (PlayerController)player.controller;

			var pauseMenu = gameState.GetPauseMenuControlledBy(controller);
			// The arena-exit modal needs an active modal flag, arena play, menu item 2, and no
			// ModalScreen already present, so repeated ticks do not stack copies.
			if (pauseMenu != null && pauseMenu.IsModalActive && pauseMenu.isPlayingInArena && pauseMenu.gameMenu.itemIndex == 2 && !screenManager.HasScreen<ModalScreen>())
			{
				if (!gameState.currentLevelBehaviour.IsMenuLevel)
				{
					var modalHost = (IGameMenuHost)new ExitArenaModal(this.hud);
					var modalMenu = new DrawableGameMenu
					{
						host = modalHost
					};

					var modalScreen = new ModalScreen(uiContext, this, localUpdateContext, modalMenu)
					{
						IsHUD = true
					};
					// The modal is shown for the controller's own player index, so only that
					// player drives it.
					modalScreen.Show(modalMenu, (sbyte)controller.playerIndex);

					this.screenManager.AddScreen(modalScreen);
				}
			}
			else
			{
				if (pauseMenu != null)
				{
					bool isInPauseMenu = pauseMenu.gameMenu.host is PauseMenu;

					// The exit entry is item 3 inside the arena pause menu and item 6 outside the
					// arena, where the host type is not checked.
					bool menuExitInArena = isInPauseMenu && pauseMenu.isPlayingInArena && pauseMenu.gameMenu.selectedItemIndex == 3;
					bool menuExitNotInArena = !pauseMenu.isPlayingInArena && pauseMenu.gameMenu.selectedItemIndex == 6;

					PlayerIndex pi;
					if ((menuExitInArena || menuExitNotInArena) && currentInput.IsMenuSelect(lastInput, null, out pi))
					{
						// An existing pure-local modal blocks a second exit-to-title prompt, so
						// holding or repeating select opens only one.
						var temp = this.screenManager.GetPureLocalScreen() as PureLocalModalScreen;
						if (temp == null)
						{
							// The modal width is the measured localized message plus 15 pixels, so
							// a message 120 pixels wide gives 135.
							var titleSize = 15 + (int)uiContext.defaultFont.MeasureString(uiContext.definitions.GetSingleString(Symbols.ExitToTitleMessage, uiContext.localSettings.language)).X;
							var modalHost = (IGameMenuHost)new ExitToTitleModal(this.hud, titleSize);
							var modalMenu = new DrawableGameMenu
							{
								host = modalHost
							};

							var modalScreen = new PureLocalModalScreen(uiContext, this, localUpdateContext, modalMenu)
							{
								IsHUD = true
							};
							modalScreen.Show(modalMenu, (sbyte)controller.playerIndex);

							this.screenManager.AddScreen(modalScreen);
						}
					}
				}

				// On a game setup level, cancel or start opens the exit prompt unless the level
				// asked to skip it for this tick.
				GameSetupLevel level = gameState.currentLevelBehaviour as GameSetupLevel;
				if (level != null && !level.ignoreExitModalForOneTick)
				{
					PlayerIndex pi;
					if (currentInput.IsMenuCancel(lastInput, null, out pi) || currentInput.IsPlayerStart(lastInput, null, out pi))
					{
						// In a local game, a player marked ReadyToDrop pressing cancel or start
						// while more than one player exists gets no prompt; pi is the player whose
						// press matched.
						if (!IsNetworkGame && level.dropInStates[(int)pi] == DropInState.ReadyToDrop)
						{
							if (GameState.GetAllPlayers(true).Count > 1)
							{
								return;
							}
						}

						var temp = this.screenManager.GetPureLocalScreen() as PureLocalModalScreen;
						if (temp == null)
						{
							var titleSize = 15 + (int)uiContext.defaultFont.MeasureString(uiContext.definitions.GetSingleString(Symbols.ExitToTitleMessage, uiContext.localSettings.language)).X;
							var modalHost = (IGameMenuHost)new ExitToTitleModal(this.hud, titleSize);
							var modalMenu = new DrawableGameMenu
							{
								host = modalHost
							};

							var modalScreen = new PureLocalModalScreen(uiContext, this, localUpdateContext, modalMenu)
							{
								IsHUD = true
							};
							// Unlike the pause-menu paths, this modal is shown with -1 instead of
							// a controller's player index.
							modalScreen.Show(modalMenu, -1);

							this.screenManager.AddScreen(modalScreen);
						}
					}
				}
			}


		}

		public bool DontDoItMan
		{
			get
			{
				// Reading the property consumes the flag: the first read after an exit returns
				// true and clears it, and later reads fall through to the screen checks.
				if (didJustExitGame)
				{
					didJustExitGame = false;
					return true;
				}

				// True is also returned while any title, setup or pure-local modal screen is
				// present, or on a local menu level that supports drop-ins.
				bool isInTitle = this.screenManager.HasScreen<SaveGameScreen>() || this.screenManager.HasScreen<TitleScreen>() || this.screenManager.HasScreen<LobbyScreen>();
				bool isInSetup = this.screenManager.HasScreen<GameSetupScreen>() || this.screenManager.HasScreen<CharacterSelectScreen>() || this.screenManager.HasScreen<ArenaSelectScreen>();
				bool isDropIn = !IsNetworkGame && gameStateManager.GameState.currentLevelBehaviour is MenuLevel && ((MenuLevel)gameStateManager.GameState.currentLevelBehaviour).SupportsDropIns;
				bool isModal = this.screenManager.HasScreen<PureLocalModalScreen>();

				if (isInTitle || isInSetup || isModal || isDropIn)
				{
					return true;
				}

				return false;
			}
		}

		public int GetLocalPlayerBits()
		{
			// Without a rollback driver the result is int.MaxValue with every low bit set; with a
			// driver it is the local peer's input assignment bits, or 0 if there is no peer info
			// yet.
			int localPeerBits = int.MaxValue;

			if (rollbackDriver != null)
			{
				if (network.LocalPeerInfo != null)
				{
					localPeerBits = (int)network.LocalPeerInfo.InputAssignment;
				}
				else
				{
					localPeerBits = 0;
				}
			}

			return localPeerBits;
		}

		public Character GetLocalPlayerForControllerIndex(int controllerIndex)
		{
			// When a network exists, only the controller matching the rollback driver's local
			// input source maps to a player, namely the first assigned index if it lies in 0 to 3;
			// anything else gives null.
			if (network != null)
			{
				if (rollbackDriver != null && controllerIndex == rollbackDriver.LocalInputSourceIndex)
				{
					if (network.LocalPeerInfo != null)
					{
						int playerIndex = network.LocalPeerInfo.InputAssignment.GetFirstAssignedPlayerIndex();

						if (0 <= playerIndex && playerIndex < 4)
							return this.GameState.GetPlayerIncludeInactive(playerIndex);
					}
				}

				return null;
			}
			// Without a network the controller index is used directly as the player index,
			// inactive players included.
			return this.GameState.GetPlayerIncludeInactive(controllerIndex);
		}


		internal void ApplyPostProcessChanges(sbyte index)
		{
			// Index -1, an empty config list, or the Reach profile turn post-processing off.
			if (index == -1 || this.postProcessEffectsList.Count == 0 || GraphicsDevice.GraphicsProfile == GraphicsProfile.Reach)
			{
				this.postProcess = null;
			}
			else
			{
				if (this.postProcess == null)
				{
					this.postProcess = this.postProcessEffectsList[index];
				}
				else
				{
					this.postProcess = this.postProcessEffectsList[index];
				}
			}

			// Every config change ends with these two calls in this order, so camera windows and
			// loaded resources follow the new selection.
			UpdateCameraWindows();
			LoadPostProcessEffects();
		}

		void NextPostProcessConfig()
		{
			if (this.postProcessEffectsList.Count == 0 || GraphicsDevice.GraphicsProfile == GraphicsProfile.Reach)
			{
				this.postProcess = null;
			}
			else
			{
				// Stepping forward goes null, first, ... last, then back to null; with three
				// configs that is null, 0, 1, 2, null.
				if (this.postProcess == null)
				{
					this.postProcess = this.postProcessEffectsList[0];
				}
				else
				{
					// A config not found in the list gives IndexOf -1, so adding one selects the
					// first entry.
					int indexOf = this.postProcessEffectsList.IndexOf(this.postProcess) + 1;
					if (indexOf == this.postProcessEffectsList.Count)
					{
						this.postProcess = null;
					}
					else
					{
						this.postProcess = this.postProcessEffectsList[indexOf];
					}
				}
			}

			UpdateCameraWindows();
			LoadPostProcessEffects();
		}

		void PreviousPostProcessConfig()
		{
			if (this.postProcessEffectsList.Count == 0 || GraphicsDevice.GraphicsProfile == GraphicsProfile.Reach)
			{
				this.postProcess =  null;
			}
			else
			{
				// Stepping backward mirrors NextPostProcessConfig: null goes to the last entry,
				// the first goes to null, and a config not in the list goes to the last.
				if (this.postProcess == null)
				{
					this.postProcess = this.postProcessEffectsList[this.postProcessEffectsList.Count - 1];
				}
				else
				{
					int itemIndex = this.postProcessEffectsList.IndexOf(this.postProcess);
					if (itemIndex == 0)
					{
						this.postProcess = null;
					}
					else if (itemIndex == -1)
					{
						this.postProcess = this.postProcessEffectsList[this.postProcessEffectsList.Count - 1];
					}
					else
					{
						this.postProcess = this.postProcessEffectsList[itemIndex - 1];
					}
				}
			}

			UpdateCameraWindows();
			LoadPostProcessEffects();
		}

		private void LoadPostProcessEffects()
		{
			if (postProcess == null)
			{
				return;
			}

			// The palette is cleared first, so it stays null when the config has no palette or
			// loading fails; on a cache hit TryGetValue sets it from loadedPalettes.
			postProcessCurrentPalette = null;

			// Load the palette
			if (postProcess.paletteEffect && postProcess.palettePath != null && !loadedPalettes.TryGetValue(postProcess.palettePath, out postProcessCurrentPalette))
			{
				try
				{
					var palette = Palette.Load(GraphicsDevice, postProcess.palettePath);
					loadedPalettes.Add(postProcess.palettePath, palette);

					postProcessCurrentPalette = palette;
				}
				catch (Exception exception)
				{
					// A failed load is logged and not cached, so the next call for that path tries
					// again.
					Log.Current.ErrorException("Failed to load palette", exception);
				}
			}

			// Load analogue filter
			if (postProcess.analogueEffect)
			{
				analogueEffect = Content.Load<Effect>("Display/analogue");
				analogueArtifacts = Content.Load<Texture2D>("Display/artifacts");

				// Tuning values are pushed from the config on each call, so switching between two
				// analogue configs updates the shader even though the same effect is loaded.
				analogueEffect.Parameters["Tuning_Sharp"].SetValue(postProcess.analogueSharp);
				analogueEffect.Parameters["Tuning_Persistence"].SetValue(postProcess.analoguePersistence);
				analogueEffect.Parameters["Tuning_Bleed"].SetValue(postProcess.analogueBleed);
				analogueEffect.Parameters["Tuning_Artifacts"].SetValue(postProcess.analogueArtifacts);

				analogueEffect.Parameters["NTSCArtifactTex"].SetValue(analogueArtifacts);
				analogueEffect.Parameters["NTSCLerp"].SetValue(0.5f);
			}
			else
			{
				if(analogueEven != null)
				{
					// With the analogue filter off, its even and odd targets are disposed and
					// nulled.
					analogueEven.Dispose();
				}
				analogueEven = null;
				if (analogueOdd != null)
				{
					analogueOdd.Dispose();
				}
				analogueOdd = null;
			}

			// Load screen
			if (postProcess.screenEffect == ScreenEffect.CRT)
			{
				// Only the effect and mask for the chosen screen mode are loaded; those of the
				// other mode are left as they were.
				crtEffect = Content.Load<Effect>("Display/crt");
				crtMask = Content.Load<Texture2D>("Display/crtmask");
			}
			if (postProcess.screenEffect == ScreenEffect.LCD)
			{
				lcdEffect = Content.Load<Effect>("Display/lcd");
				lcdMask = Content.Load<Texture2D>("Display/lcdmask");
			}
		}

		static void SwapRenderTargets(ref RenderTarget2D one, ref RenderTarget2D two)
		{
			var tmp = one;
			one = two;
			two = tmp;
		}

		static void LazySetupRenderTarget(ref RenderTarget2D renderTarget, Camera camera, GraphicsDevice device, Color? clearColor = null)
		{
			LazySetupRenderTarget(ref renderTarget, camera.RenderSize.X, camera.RenderSize.Y, device, clearColor);
		}

		static void LazySetupRenderTarget(ref RenderTarget2D renderTarget, int width, int height, GraphicsDevice device, Color? clearColor = null)
		{
			// Sizes are clamped to 1 through 2048 on Reach or 4096 otherwise, so a request of 5000
			// by 0 on HiDef yields 4096 by 1.
			int profileLimit = device.GraphicsProfile == GraphicsProfile.Reach ? 2048 : 4096;

			width = width.Clamp(1, profileLimit);
			height = height.Clamp(1, profileLimit);

			// A target is rebuilt only when missing or of a different size, and the old one is
			// disposed first.
			if (renderTarget == null || renderTarget.Width != width || renderTarget.Height != height)
			{
				if (renderTarget != null)
				{
					renderTarget.Dispose();
				}

				renderTarget = new RenderTarget2D(device, width, height);

				if (clearColor != null)
				{
					// Clearing leaves the new target bound on the device, so the caller has to set
					// the render target it wants afterwards.
					device.SetRenderTarget(renderTarget);
					device.Clear(clearColor.Value);
				}
			}
		}
	}
}
