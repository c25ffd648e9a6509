/*
 * Renders each frame through a chain of off-screen render targets, and keeps an integer zoom in
 * step with the window size. ClientSizeChanged saves the new window size to local settings and
 * pushes it into an open graphics settings menu. It then recomputes zoom and camera windows.
 * GameDraw draws menu screens into their own target, draws the world into one game target, then
 * builds the fade, flash and HUD passes by swapping between the two game targets. The finished
 * image goes either straight to the backbuffer or through the palette, analogue, CRT or LCD passes
 * chosen by postProcess. Every swap is followed by SetRenderTarget on the new base before anything
 * is drawn.
 */
using System;
using System.Diagnostics;
using System.Linq;
using fwd.rollback;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Pixel3D;
using Pixel3D.Animations;
using Pixel3D.Audio;
using Pixel3D.Engine;
using Pixel3D.Extensions;
using Pixel3D.Network;
using Pixel3D.Sorting;
using Pixel3D.UI;
using Pixel3D.UI.Debug;
using Pixel3D.UI.Menu;
using Pixel3D.UI.Patching;
using RCRU.Engine;
using RCRU.Engine.Actors;
using RCRU.Engine.Clips;
using RCRU.Engine.Levels;
using RCRU.Engine.LevelBehaviours;
using RCRU.Engine.LevelBehaviours.Levels;
using RCRU.Engine.LevelBehaviours.Menus;
using RCRU.Engine.Limbs;
using RCRU.Engine.LocalData;
using RCRU.Engine.Particles;
using RCRU.Engine.Projectiles;
using RCRU.Engine.Reactions.Presets;
using RCRU.Engine.Skins;
using RCRU.Engine.Skins.References.FixedLooks;
using RCRU.Engine.Skins.Skins;
using RCRU.Engine.Story;
using RCRU.Engine.Story.Sections.Mission;
using RCRU.Engine.Story.Triggers;
using RCRU.Engine.UI;
using RCRU.Engine.UI.Buttons;
using RCRU.Engine.UI.Options;
using RCRU.Engine.Upgrades;
using RCRU.Engine.Weapons;
using RCRU.NetworkedRollback;
using RCRU.Screens;

namespace RCRU
{
    public partial class RCRUGame : Game, IAcceptsDesyncDumps
    {
        /// <summary>
        /// Saves the new client size and refreshes any visible graphics settings menu. The zoom and
        /// camera recalculation at the end still runs when uiContext is null.
        /// </summary>
        private void ClientSizeChanged(object sender, EventArgs args)
        {
            if (uiContext != null)
            {
                // The ushort casts wrap any dimension above 65535.
                uiContext.localSettings.screenWidth = (ushort)this.Window.ClientBounds.Width;
                uiContext.localSettings.screenHeight = (ushort)this.Window.ClientBounds.Height;

                // The settings file is written on every resize event this handler receives.
                uiContext.localSettings.WriteToFile();

                {
                    // The menu's displayed size is only updated when a local player has a game
                    // menu open and the pure local screen is an OptionsScreen hosting a
                    // GraphicsSettingsMenu. In that case the menu shows the real window size.
                    int localBits = GetLocalPlayerBits();
                    GameMenu gm;
                    if ((gm = GameState.GetFirstLocalGameMenu(localBits)) != null)
                    {
                        LocalScreen local = screenManager.GetPureLocalScreen();
                        if (local is OptionsScreen op)
                        {
                            DrawableGameMenu dgm = op.pureLocalHost;

                            if (dgm?.host is GraphicsSettingsMenu g)
                            {
                                g.SetScreenDimensionsExternally(uiContext.localSettings.screenWidth, uiContext.localSettings.screenHeight);
                            }
                        }
                    }
                }
            }

            RecalculateZoomAndUpdateCameras();
        }

        /// <summary>
        /// Picks the largest whole zoom at which a 360x224 area fits the back buffer on both axes,
        /// and never goes below 1. At 1920x1080, 1920/360=5 and 1080/224=4, so zoom is 4. With
        /// debugSplitCameras the width is halved: 960/360=2 gives zoom 2. At 640x200 the height
        /// gives 0, which is clamped to 1.
        /// </summary>
        private void RecalculateZoomAndUpdateCameras()
        {
            PresentationParameters p = GraphicsDevice.PresentationParameters;
            int w = p.BackBufferWidth;
            int h = p.BackBufferHeight;
            if (debugSplitCameras) w /= 2;
            int x = w / 360;
            int y = h / 224;
            int newZoom = Math.Max(1, Math.Min(x, y));

            this.zoom = newZoom;
            // Runs after the new zoom is stored, so the camera windows are worked out from it.
            UpdateCameraWindows();
        }

        private void GameDraw()
        {
            // Holds the viewport from before any target change. The CRT and LCD passes use its
            // width and height as the size of the final output.
            Viewport currentRenderTarget = GraphicsDevice.Viewport;

            // Each pair is created on first use and reused every frame after that. The game pair
            // is sized by gameAndHudRenderTargetCamera and the screen pair by screenCamera.
            LazySetupRenderTarget(ref gameRenderTargetOne, gameAndHudRenderTargetCamera, GraphicsDevice);
            LazySetupRenderTarget(ref gameRenderTargetTwo, gameAndHudRenderTargetCamera, GraphicsDevice);

            LazySetupRenderTarget(ref screenRenderTargetOne, screenCamera, GraphicsDevice);
            LazySetupRenderTarget(ref screenRenderTargetTwo, screenCamera, GraphicsDevice);

            RenderTarget2D baseRenderTarget = gameRenderTargetOne;
            RenderTarget2D workingRenderTarget = gameRenderTargetTwo;

            // With no postProcess, the final image goes to the backbuffer through rootCamera's
            // view matrix. Otherwise it stays in a render target until the post-processing stage.
            bool drawToScreen = postProcess == null;

            // While any screen is stacked or the level behaviour is a TV menu, the world is not
            // drawn unless forceGameDraw is set.
            bool localTvMenu =
                (screenManager != null && screenManager.Count > 0) ||
                (GameState.currentLevelBehaviour.IsTvMenu);

            int localBits = GetLocalPlayerBits();

            RCRU.Engine.UI.DrawableGameMenu gm = GameState.GetFirstLocalGameMenu(localBits) as RCRU.Engine.UI.DrawableGameMenu;

            // Menu screens are drawn into their own target first, and the returned texture is
            // composited near the end. It stays null when there is no screenManager.
            RenderTarget2D screen = null;
            if (screenManager != null)
            {
                screen = screenManager.DrawScreensToRenderTarget(gm, screenCamera, screenRenderTargetOne, screenRenderTargetTwo);
            }

            if (forceGameDraw || !localTvMenu)
            {
                // Full-screen level behaviours give the weather particles the HUD camera instead
                // of the game camera as their basis.
                bool fullscreen = GameState.currentLevelBehaviour is IAmFullScreen;
                Camera hudBasisCamera = fullscreen ? hudCamera : gameCamera;

                #region Game Renderering:
                GraphicsDevice.SetRenderTarget(baseRenderTarget);
                GraphicsDevice.Clear(Color.Black);

                // Targeting is updated before the viewport check, so the validity test sees this
                // frame's camera.
                UpdateCameraTargeting(gameCamera);

                if (gameCamera.IsViewportValid)
                {
                    GraphicsDevice.Viewport = gameCamera.Viewport;

                    // The level's camera bounds are converted from world to content to view
                    // coordinates and shifted by the viewport origin. They are then intersected
                    // with the current scissor, so drawing outside the level is clipped. The old
                    // rectangle is put back after the overlays.
                    bool useScissor = GameState.currentLevel != null && useLevelScissor;
                    Rectangle rect = GraphicsDevice.ScissorRectangle;
                    if (useScissor)
                    {
                        Rectangle scissorArea = gameCamera.ContentToView(gameCamera.WorldZeroToContent(GameState.currentLevel.cameraBounds));
                        Rectangle vp = this.GraphicsDevice.Viewport.Bounds;
                        scissorArea.X += vp.X;
                        scissorArea.Y += vp.Y;
                        GraphicsDevice.ScissorRectangle = Rectangle.Intersect(rect, scissorArea);
                    }

                    // Both lists are refilled from scratch each frame by RegisterForDrawing.
                    sortedDrawList.Clear();
                    shadowCasterList.Clear();
                    GameState.RegisterForDrawing(sortedDrawList, shadowCasterList, gameStateManager.smoothingManager);
                    // Rain or snow particles are only registered when no full-screen effect is
                    // active.
                    if (GameState.fullScreenEffect == null)
                    {
                        if (GameState.currentLevelBehaviour.weatherType == WeatherType.Raining)
                        {
                            rainDrops.RegisterToDraw(sortedDrawList, definitions, hudBasisCamera, GameState.currentLevel.cameraBounds);
                        }
                        else if (GameState.currentLevelBehaviour.weatherType == WeatherType.Snowing)
                        {
                            snowFlakes.RegisterToDraw(sortedDrawList, definitions, hudBasisCamera, GameState.currentLevel.cameraBounds);
                        }
                    }

                    GameState.Draw(gameCamera, this.GraphicsDevice, drawContext, sortedDrawList, shadowCasterList, localSettings.displayDamage, stateDebugView.SortRemovedEdgeHandler, gameStateManager.smoothingManager);
                    // A second pass over the already drawn world adds player indicators and
                    // falling rain on top. It reuses this frame's shadow casters.
                    drawContext.Begin(gameCamera, shadowCasterList);

                    {
                        EnumerablePlayers localPlayers = GameState.GetAllPlayers(true);
                        foreach (Character c in localPlayers)
                        {
                            DrawPlayerIndicators(c);
                        }
                        if (GameState.currentLevelBehaviour.weatherType == WeatherType.Raining && GameState.fullScreenEffect == null)
                        {
                            DrawRainFall();
                        }

                        drawContext.End();

                        // Restored only after End, so the indicators and rain are clipped to the
                        // level as well.
                        if (useScissor) GraphicsDevice.ScissorRectangle = rect;
                    }
                }
                #endregion
                #region Screen and HUD rendering stage:

                // Read once, so every pass below uses the same fade level.
                int fl = fadeDirector.FadeLevel;

                // The finished world image becomes the source (working), and the base target is
                // cleared to receive the tinted copy plus the HUD.
                SwapRenderTargets(ref baseRenderTarget, ref workingRenderTarget);

                GraphicsDevice.SetRenderTarget(baseRenderTarget);
                GraphicsDevice.Clear(Color.Black);

                {
                    Color c = Color.White;
                    bool flash = true;
                    bool redFlash = false;
                    // During the base self-destruct with flashing disabled, only a steady red tint
                    // is used. Otherwise flashTime counts frames since the destruct began. Bits 6
                    // to 8 choose one of eight 64-frame phases, repeating every 512 frames. Phases
                    // 1, 2, 3 and 7 stay lit. Phase 0 lights 5 of every 20 frames, phase 4 lights
                    // 30 of 38, phase 5 is dark and phase 6 lights 4 of 18.
                    if (GameState.currentLevelBehaviour is UndergroundBaseLevel && GameState.storyProgress.baseDestructStartedAt > -1)
                    {
                        if (disableFlashing)
                        {
                            redFlash = true;
                        }
                        else
                        {
                            int flashTime = GameState.frameCounter - GameState.storyProgress.baseDestructStartedAt;
                            flash = true;
                            switch ((flashTime >> 6) & 7)
                            {
                                case 0:
                                    flash = (flashTime % 20) < 5;
                                    break;
                                case 4:
                                    // short burst:
                                    flash = (flashTime % 38) < 30;
                                    break;
                                case 5:
                                    flash = false;
                                    break;
                                case 6:
                                    flash = (flashTime % 18) < 4;
                                    break;

                            }

                            // Independently, red is on for 72 of every 190 frames. For flashTime
                            // 300: phase 300>>6=4, and 300%38=34 is not below 30, so flash is
                            // false. 300%190=110 is not below 72, so redFlash is false too, which
                            // selects the grey palette.
                            redFlash = (flashTime % 190) < 72;
                        }
                    }

                    // A running fade overrides all self-destruct tinting.
                    if (fl != 0)
                    {
                        fadeEffect.SetupForFadeLevel(fl);
                        sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, fadeEffect.effect);
                    }
                    else
                    {
                        // Flash on with red off gives a plain copy. Both on gives the red palette,
                        // red alone gives dark red, and neither gives palette 4. Outside the
                        // self-destruct, flash is true and redFlash false, so this is the usual
                        // path.
                        if (flash && !redFlash)
                        {
                            sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null);
                        }
                        else
                        {
                            if (flash && redFlash)
                            {
                                fadeEffect.SetCustomPalette(fadeEffect.red, new Color(255, 56, 56, 160));
                            }
                            else if (redFlash)
                            {
                                fadeEffect.SetCustomPalette(fadeEffect.darkred, new Color(210, 0, 0, 128));
                            }
                            else
                            {
                                fadeEffect.SetCustomPalette(fadeEffect.palettes?[4], new Color(80, 80, 80, 32));
                            }
                            sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, fadeEffect.effect);
                        }
                    }


                    sb.Draw(workingRenderTarget, Vector2.Zero, c);
                    sb.End();

                    // Cleared before the HUD draws, so only highlights requested this frame are
                    // processed.
                    hud.DrawContext.tutorialHighlights.Clear();

                    if (showHud && hudCamera.IsViewportValid)
                    {
                        GraphicsDevice.Viewport = hudCamera.Viewport;
                        hud.Draw(gm, hudCamera);
                    }

                    // The whole frame, game and HUD, is redrawn dimmed at fade level 3. Each
                    // highlight is then copied back undimmed from the working target. Each
                    // rectangle is clipped to the HUD camera's world bounds and converted to
                    // content coordinates for the source and render coordinates for the
                    // destination. Empty results are skipped.
                    if (hud.DrawContext.tutorialHighlights.Count > 0)
                    {
                        // There were highlights requested. Process their intersection with the game:
                        SwapRenderTargets(ref baseRenderTarget, ref workingRenderTarget);
                        GraphicsDevice.SetRenderTarget(baseRenderTarget);

                        fadeEffect.SetupForFadeLevel(3);

                        sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, fadeEffect.effect);
                        sb.Draw(workingRenderTarget, Vector2.Zero, Color.White);
                        sb.End();

                        sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null);

                        foreach (Rectangle r in hud.DrawContext.tutorialHighlights)
                        {
                            Rectangle r0 = Rectangle.Intersect(hudCamera.WorldZeroBounds, r);
                            Rectangle r1 = hudCamera.WorldZeroToContent(r0);
                            if (r1.Width > 0 && r1.Height > 0)
                            {
                                Rectangle r2 = hudCamera.ContentToRender(r1);

                                sb.Draw(workingRenderTarget, r2, r1, Color.White);
                            }
                        }

                        sb.End();
                    }
                }



                // Level overlays are drawn after the highlight pass, so they are never dimmed by
                // it.
                if (hudCamera.IsViewportValid)
                {
                    GraphicsDevice.Viewport = hudCamera.Viewport;

                    drawContext.Begin(hudCamera, shadowCasterList);
                    GameState.currentLevelBehaviour.DrawOverlays(drawContext);
                    drawContext.End();
                }

                // On the direct path, the base target is drawn to the backbuffer through
                // rootCamera's view matrix. While players have paused the simulation, it is drawn
                // at fade level 1 with linear sampling.
                if (drawToScreen)
                {
                    GraphicsDevice.SetRenderTarget(null);
                    GraphicsDevice.Clear(Color.Black);// so window resizes are ugly, not blindingly loud.

                    if (GameState.SimulationPausedByPlayers)
                    {
                        fadeEffect.SetupForFadeLevel(1);
                        sb.Begin(SpriteSortMode.Deferred, null, SamplerState.LinearClamp, null, null, fadeEffect.effect, rootCamera.ViewMatrix);
                    }
                    else
                    {
                        sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null, rootCamera.ViewMatrix);
                    }

                    sb.Draw(baseRenderTarget, Vector2.Zero, Color.White);
                    sb.End();
                }
                else
                {
                    // With post-processing active, the pause dimming is an extra pass inside the
                    // target chain instead, so later effects see the dimmed image.
                    if (GameState.SimulationPausedByPlayers)
                    {
                        SwapRenderTargets(ref baseRenderTarget, ref workingRenderTarget);
                        GraphicsDevice.SetRenderTarget(baseRenderTarget);

                        fadeEffect.SetupForFadeLevel(1);

                        sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, fadeEffect.effect);
                        sb.Draw(workingRenderTarget, Vector2.Zero, Color.White);
                        sb.End();
                    }
                }
                #endregion
            }
            else
            {
                // When only menus are drawn, the world is skipped. Only the destination is
                // cleared: the backbuffer, or the base target when post-processing follows.
                if (drawToScreen)
                {
                    GraphicsDevice.SetRenderTarget(null); // the window/backbuffer.
                    GraphicsDevice.Clear(Color.Black);
                }
                else
                {
                    GraphicsDevice.SetRenderTarget(baseRenderTarget);
                    GraphicsDevice.Clear(Color.Black);
                }
            }

            #region Post-Screen Rendering:
            // On the direct path, the debug view and the menu screen go straight onto the
            // backbuffer. The screen is scaled by zoom and placed at the content rectangle's
            // origin times zoom, so with zoom 3 and X 10 it starts at pixel 30.
            if (drawToScreen)
            {
                stateDebugView.Draw(sb, debugFontSmall, standardFont, whitePixel, crosshair, gameCamera, sortedDrawList, gameStateManager.updateContext);

                if (screen != null && menuRootCamera.IsViewportValid)
                {
                    GraphicsDevice.Viewport = menuRootCamera.Viewport;
                    sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null);
                    sb.Draw(screen, new Vector2(screenCameraContentRectangle.X, screenCameraContentRectangle.Y) * zoom, null, Color.White, 0, Vector2.Zero, zoom, SpriteEffects.None, 0);
                    sb.End();
                }

                if (screenManager != null)
                {
                    screenManager.DrawRootCameraItems(gm, menuRootCamera);
                }
            }
            else
            {
                // With post-processing, the menu screen is drawn at scale 1 into the current base
                // target, so the later effects apply to the menus too.
                if (screen != null)
                {
                    sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null);
                    sb.Draw(screen, new Vector2(screenCameraContentRectangle.X, screenCameraContentRectangle.Y), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                    sb.End();
                }

                // Copies the frame through fadeEffect with the current post-process palette,
                // recolouring it before the analogue and screen effects.
                if (postProcess != null && postProcess.paletteEffect && postProcessCurrentPalette != null)
                {
                    SwapRenderTargets(ref baseRenderTarget, ref workingRenderTarget);
                    GraphicsDevice.SetRenderTarget(baseRenderTarget);

                    fadeEffect.SetCustomPalette(postProcessCurrentPalette, Color.White);

                    sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, fadeEffect.effect);
                    sb.Draw(workingRenderTarget, Vector2.Zero, Color.White);
                    sb.End();
                }

                if (postProcess != null && postProcess.analogueEffect)
                {
                    // The analogue pass alternates between two persistent targets. This frame's
                    // output goes to one, while the other, holding last frame's output, is read as
                    // prevFrameMap.
                    this.analogueOddFrame = !this.analogueOddFrame;

                    LazySetupRenderTarget(ref this.analogueEven, this.gameAndHudRenderTargetCamera, this.GraphicsDevice, Color.Black);
                    LazySetupRenderTarget(ref this.analogueOdd, this.gameAndHudRenderTargetCamera, this.GraphicsDevice, Color.Black);

                    RenderTarget2D prevFrameRenderTarget = analogueOddFrame ? analogueEven : analogueOdd;
                    RenderTarget2D cleanRenderTarget = analogueOddFrame ? analogueOdd : analogueEven;

                    GraphicsDevice.SetRenderTarget(cleanRenderTarget);
                    GraphicsDevice.Clear(Color.Black);


                    // The reciprocal sizes are passed as separate horizontal and vertical vectors,
                    // one texel step along each axis.
                    analogueEffect.Parameters["RcpScrWidth"].SetValue(new Vector2(1f / baseRenderTarget.Width, 0));
                    analogueEffect.Parameters["RcpScrHeight"].SetValue(new Vector2(0, 1f / baseRenderTarget.Height));
                    analogueEffect.Parameters["curFrameMap"].SetValue(baseRenderTarget);
                    analogueEffect.Parameters["prevFrameMap"].SetValue(prevFrameRenderTarget);

                    sb.Begin(SpriteSortMode.Deferred, null, null, null, null, this.analogueEffect);
                    sb.Draw(baseRenderTarget, Vector2.Zero, Color.White);
                    sb.End();

                    // Clears both texture parameters after drawing, so neither target stays bound
                    // as a shader input when it is next used as a render target.
                    analogueEffect.Parameters["curFrameMap"].SetValue((Texture2D)null);
                    analogueEffect.Parameters["prevFrameMap"].SetValue((Texture2D)null);

                    // Later stages only read this target, so it survives unchanged as the previous
                    // frame for the next analogue pass.
                    baseRenderTarget = cleanRenderTarget;
                }

                // Every branch ends on the backbuffer. The default draws the base scaled by
                // rootCamera's content zoom over a cyan clear.
                switch (postProcess?.screenEffect ?? ScreenEffect.None)
                {
                    case ScreenEffect.None:
                    default:
                        GraphicsDevice.SetRenderTarget(null);
                        GraphicsDevice.Clear(Color.Cyan);

                        sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null);
                        sb.Draw(baseRenderTarget, Vector2.Zero, null, Color.White, 0, Vector2.Zero, rootCamera.RenderContentZoom, SpriteEffects.None, 0);
                        sb.End();
                        break;
                    case ScreenEffect.CRT:
                    {
                        // The CRT pass first doubles the image with point sampling into
                        // upScaleRenderTarget. That texture is bound to slot 1 with linear
                        // sampling, and the mask to slot 2 with wrapping.
                        LazySetupRenderTarget(ref upScaleRenderTarget, baseRenderTarget.Width * 2, baseRenderTarget.Height * 2, GraphicsDevice);
                        GraphicsDevice.SetRenderTarget(upScaleRenderTarget);

                        sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null);
                        sb.Draw(baseRenderTarget, Vector2.Zero, null, Color.White, 0, Vector2.Zero, 2f, SpriteEffects.None, 0);
                        sb.End();
                        GraphicsDevice.SetRenderTarget(null);
                        GraphicsDevice.Clear(Color.Black);

                        GraphicsDevice.Textures[1] = upScaleRenderTarget;
                        GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;

                        GraphicsDevice.Textures[2] = crtMask;
                        GraphicsDevice.SamplerStates[2] = SamplerState.LinearWrap;

                        crtEffect.Parameters["textureSize"].SetValue(new Vector2(baseRenderTarget.Width, baseRenderTarget.Height));
                        crtEffect.Parameters["ViewProjection"].SetValue(Camera.CreateSpriteBatchProjectMatrix(currentRenderTarget.Width, currentRenderTarget.Height));

                        // aspectScale widens whichever axis the backbuffer has in excess. For
                        // example, a 360x224 base (about 1.607) on 1920x1080 (about 1.778) gives
                        // (1.106, 1), times 2.2 gives about (2.43, 2.2). The image is then
                        // stretched over the full backbuffer.
                        double screenRatio = (double)baseRenderTarget.Width / baseRenderTarget.Height;
                        double backBufferRatio = (double)currentRenderTarget.Width / currentRenderTarget.Height;
                        Vector2 aspectScale = backBufferRatio > screenRatio ? new Vector2((float)(backBufferRatio / screenRatio), 1) : new Vector2(1, (float)(screenRatio / backBufferRatio));
                        aspectScale *= 2.2f; crtEffect.Parameters["aspectScale"].SetValue(aspectScale);

                        sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, crtEffect);
                        sb.Draw(baseRenderTarget, currentRenderTarget.Bounds, Color.White);
                        sb.End();
                        break;
                    }
                    case ScreenEffect.LCD:
                    {
                        GraphicsDevice.SetRenderTarget(null);
                        // The LCD pass clears to the palette's white when a palette is set, so the
                        // border matches the screen colour.
                        GraphicsDevice.Clear(postProcessCurrentPalette != null ? postProcessCurrentPalette.white : Color.Black);

                        GraphicsDevice.Textures[1] = lcdMask;
                        GraphicsDevice.SamplerStates[1] = SamplerState.LinearWrap;

                        lcdEffect.Parameters["textureSize"].SetValue(new Vector2(baseRenderTarget.Width, baseRenderTarget.Height));

                        // Uses the largest whole scale that fits, at least 1, and centres the
                        // result. A 360x224 base on 1920x1080 gets scale min(5, 4)=4, so it is
                        // 1440x896 placed at (240, 92).
                        int toScaleX = currentRenderTarget.Width / baseRenderTarget.Width;
                        int toScaleY = currentRenderTarget.Height / baseRenderTarget.Height;
                        int size = Math.Max(1, Math.Min(toScaleX, toScaleY));

                        int width = baseRenderTarget.Width * size, height = baseRenderTarget.Height * size;
                        Rectangle r = new Rectangle(currentRenderTarget.Width / 2 - width / 2, currentRenderTarget.Height / 2 - height / 2, width, height);

                        sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, lcdEffect);
                        sb.Draw(baseRenderTarget, r, Color.White);
                        sb.End();
                        break;
                    }
                }
            }

            // Debug overlays are drawn last on the root camera viewport, above the output of every
            // path.
            if (rootCamera.IsViewportValid)
            {
                GraphicsDevice.Viewport = rootCamera.Viewport;

                DrawDebugInterfaceOverlays(rootCamera);
            }
            #endregion
        }
    }
}
