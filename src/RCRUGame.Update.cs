/*
 * Runs one frame of game logic. It reads input and developer hotkeys, then advances the
 * simulation: through the rollback driver when one exists, otherwise by stepping the game state
 * manager locally a dev-adjustable number of times. After that it drives sound effects, ambient
 * audio, music, gamepad rumble and weather particles from the resulting state, and updates the
 * console, menus, HUD and drop-ins. Window and display hotkeys come next, and a pending network
 * disconnect is checked last. The order matters: input is updated before any dev key is queried,
 * and audio, rumble and weather read the state the simulation step just produced.
 */
using System;
using Common;
using Common.Serialization;
using fwd.p2p;
using fwd.rollback;
using fwd.rollback.input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using NetworkXNA;
using Pixel3D;
using RCRU.Engine;
using RCRU.Engine.Actors;
using RCRU.Engine.Audio;
using RCRU.Engine.Controllers;
using RCRU.Engine.Levels;
using RCRU.Engine.LocalData;
using RCRU.Engine.Story;
using RCRU.Engine.Unlocks;
using RCRU.Engine.UI;
using RCRU.Networking;
using RCRU.Screens;

namespace RCRU
{
    public partial class RCRUGame : Game, IAcceptsDesyncDumps
    {
        #region Game State, Game Loop

        private void GameUpdate(GameTime gameTime)
        {
            fixupXnaClock.Update();

            // Caches the window focus once per frame; the input update and the audio fade below
            // both use this value.
            isActive = base.IsActive;

            GlobalInput.Input.Update(isActive);
            GlobalInput.DevMode.Update();
            GlobalInput.DevKey.StartFrame();

            GlobalInput.DevKey.Toggle(GlobalInput.DevModes.All, Keys.F12, "Mute", ref mute);
            // Fades master volume in or out by 0.04 per frame, so going from silent to full takes
            // 25 frames after the window regains focus. Mute overrides the fade with 0.
            activeFade = MathHelper.Clamp(activeFade + (isActive ? .04f : -.04f), 0, 1);
            SafeSoundEffect.MasterVolume = mute ? 0 : activeFade;

            // Ctrl+F12 toggles music. Only an exact 0 counts as silenced; any other volume,
            // including one set elsewhere, is dropped to 0.
            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.All, Keys.F12, GlobalInput.Modifiers.Control, "Silence Music"))
            {
                if (MusicManager.Volume == 0)
                {
                    MusicManager.Volume = 0.7f;
                }
                else
                {
                    MusicManager.Volume = 0;
                }
            }

            // The flag is consumed here, so however many times it was raised since the last frame,
            // one achievement cue plays.
            if (makeAchievementSound)
            {
                uiContext.audioPlayer.PlayCueGlobal(CueName.Achievement, null);
                makeAchievementSound = false;
            }

            stateDebugView.Update();

            GlobalInput.DevKey.Toggle(GlobalInput.DevModes.Display, Keys.H, "Draw shadow receiver masks", ref drawContext.debugDrawShadowReceivers);
            GlobalInput.DevKey.Toggle(GlobalInput.DevModes.Display, Keys.H, GlobalInput.Modifiers.Control, "Draw shadow receiver culling", ref drawContext.debugDrawShadowReceiverCulling);
            // Post-process cycling is offered only when the graphics profile is not Reach. The key
            // label shows the current post-process name, or null when none is set.
            if (GraphicsDevice.GraphicsProfile != GraphicsProfile.Reach)
            {
                if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Display, Keys.L, "Next post-process", postProcess == null ? null : postProcess.name))
                {
                    NextPostProcessConfig();
                }
            }
            if (GraphicsDevice.GraphicsProfile != GraphicsProfile.Reach)
            { 
                if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Display, Keys.L, GlobalInput.Modifiers.Shift, "Previous post-process", postProcess == null ? null : postProcess.name))
                {
                    PreviousPostProcessConfig();
                }
            }

            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Network, Keys.T, "Test serializer"))
            {
                TestSerializer();
            }
            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Network, Keys.T, GlobalInput.Modifiers.Shift, "Benchmark serializer"))
            {
                BenchmarkSerializer();
            }

            {
                // unused
                GlobalInput.DevKey.WentDown(GlobalInput.DevModes.All, Keys.F9, "(Reserved for FRAPS)");
                GlobalInput.DevKey.WentDown(GlobalInput.DevModes.All, Keys.F10, "(Reserved for FRAPS)");
            }

            #region Debug_Network

            GlobalInput.DevKey.Toggle(GlobalInput.DevModes.Network, Keys.Y, "Show rollback debug info", ref showRollbackDebugInfo);

            #endregion

            GlobalInput.DevKey.Toggle(GlobalInput.DevModes.All, Keys.F8, "Show controller state", ref showControls);

            #region Control States

            // Alt+1..4 picks which player the dev keyboard drives and which one the dev camera
            // follows. It is ignored while the dev mode is Gameplay. Keys.D1 + i depends on the
            // digit keys being consecutive in the Keys enum. The label shows the current target
            // one-based.
            for (int i = 0; i < 4; i++)
            {
                if (GlobalInput.DevMode.Current != GlobalInput.DevModes.Gameplay && GlobalInput.DevKey.WentDown(GlobalInput.DevModes.All, Keys.D1 + i, GlobalInput.Modifiers.Alt, "Set player input target", (InputMapping.devModeKeyboardTarget + 1).ToString()))
                {
                    InputMapping.devModeKeyboardTarget = i;
                    devCameraFocusTarget = i;
                }
            }

            #endregion

            // Cleared before the network pumps and the simulation step. In the local path only a
            // set developerPause drops the step count to zero.
            developerPause = false;

            // Network and lobby services are pumped before input is gathered and the simulation
            // advances.
            UpdateNetwork();
            Steam_LobbyUpdate();
            Galaxy_LobbyUpdate();

            // Gamepads.
            int playerBits = GetLocalPlayerBits();
            // The local player bitmask goes to the simulation's update context and to local
            // settings. It is also reused below for ambient sound and the local game menu lookup.
            gameStateManager.updateContext.localPlayerBits = playerBits;
            localSettings.localPlayerBits = playerBits;

            // Time scale for slowmo.
            int updateFrequency = 1;

            // Network path. The rollback driver receives the elapsed time and this frame's
            // combined input and runs the simulation itself. The achievement tracker counts only
            // the local peer's input assignment, or 0 when there is no local peer info.
            if (rollbackDriver != null)
            {
                if (gameStateManager.updateContext.achievementTracker != null)
                    gameStateManager.updateContext.achievementTracker.SetLocalPlayerBits(
                        (uint)(network.LocalPeerInfo == null ? 0 : network.LocalPeerInfo.InputAssignment)
                        );
                rollbackDriver.Update(gameTime.ElapsedGameTime, InputMapping.GetMultiInputState(localSettings, IsInLocalMenu, controllerUsage));
                developerPause = false;
            }
            else
            {
                // Local path. Input is gathered once and fed unchanged to every simulation step
                // taken this frame.
                MultiInputState input = InputMapping.GetMultiInputState(localSettings, IsInLocalMenu, controllerUsage);

                if (GlobalInput.DevMode.Current != 0)
                {
                    if (developerPause)
                    {
                        updateFrequency = 0;
                    }
                    if (GlobalInput.Input.IsKeyDown(Keys.OemOpenBrackets))
                    {
                        // While [ is held in a dev mode, the step count is 16 with Shift, 8 with
                        // Shift+Ctrl, 2 with no modifier and 1 with Ctrl alone. For example,
                        // Shift+[ runs 16 simulation steps in one frame. This also overrides a
                        // developer pause.
                        updateFrequency = GlobalInput.Input.Shift ? (GlobalInput.Input.Control ? 8 : 16) : (GlobalInput.Input.Control ? 1 : 2);
                    }
                }

                // Offline, all four player bits (1|2|4|8 = 15) are treated as local for
                // achievements.
                if (gameStateManager.updateContext.achievementTracker != null)
                    gameStateManager.updateContext.achievementTracker.SetLocalPlayerBits(1 | 2 | 4 | 8);

                // With updateFrequency 0 the simulation does not advance this frame, but the rest
                // of the frame still runs.
                for (int j = 0; j < updateFrequency; j++)
                {
                    gameStateManager.Update(input, true);
                }
            }

            GlobalInput.DevKey.Toggle(GlobalInput.DevModes.Network, Keys.J, "Toggle Smoothing", ref gameStateManager.smoothingEnabled);
            // Smoothing is updated after the simulation step on both paths, whichever way the
            // toggle is set.
            gameStateManager.UpdateSmoothing();

            // Ctrl+K zeroes stamina on every character on Team.Evil and knocks each one down. The
            // first player is recorded as last attacker and damage source before KnockDown is
            // called. player may be null if GetFirstPlayer finds none.
            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Gameplay, Keys.K, GlobalInput.Modifiers.Control, "Kill Team.Evil"))
            {
                Character player = LevelBehaviour.GetFirstPlayer(gameStateManager.updateContext);
                foreach (Actor a in gameStateManager.updateContext.GameState.actors)
                {
                    Character c = a as Character;
                    if (c != null && c.team == Team.Evil)
                    {
                        c.stamina = 0;
                        c.lastHitBy = player;
                        c.lastDamageSource = player;
                        c.KnockDown(gameStateManager.updateContext, player);
                    }
                }
            }

            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Gameplay, Keys.O, GlobalInput.Modifiers.Control, "Unlock all moves"))
            {
                // Ctrl+O unlocks all moves. The mask depends on arena mode, whether the story is
                // in act 0, whether the story was won and reset, and exclusiveKunioRiki. Each
                // character type is mapped through GetNextAvailable under that mask, and that
                // hero's unlock is fetched or lazily created. A null result is skipped. Every move
                // flag bit is then set.
                ulong f = UnlockCollection.GetMaskFor(gameStateManager.GameState.gameType == GameType.Arena, gameStateManager.GameState.storyProgress.Act == 0, gameStateManager.GameState.storyProgress.wonAndResetStory, exclusiveKunioRiki);
                foreach (Character c in GameState.GetAllPlayers(false))
                {
                    PlayerController pc = (PlayerController)c.controller;
                    pc.UnlockFlags = UInt32.MaxValue;
                    for (byte ci = 0; ci < (byte)CharacterType.End; ci++)
                    {
                        CharacterType t = pc.unlockCollection.GetNextAvailable((CharacterType)ci, f, 0x1);
                        Unlock u = pc.unlockCollection.GetHeroIfUnlockedLazyCreate(t);
                        if (u != null)
                        {
                            u.moveUnlockFlags = UInt32.MaxValue;
                        }
                    }
                }
            }

            // Shift+O unlocks, for everyone, each character type from Alex up to End that the
            // fixed mask contains.
            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Gameplay, Keys.O, GlobalInput.Modifiers.Shift, "Unlock all characters"))
            {
                for (CharacterType it = CharacterType.Alex; it < CharacterType.End; it++)
                {
                    if (UnlockCollection.MaskContains(0xE1FFFFBFFFFFFFul, it))
                    {
                        gameStateManager.GameState.UnlockForEveryone(it);
                    }
                }
            }

            // Alt+O mirrors Ctrl+O but clears the player's unlock flags and each reachable hero's
            // move flags to 0.
            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Gameplay, Keys.O, GlobalInput.Modifiers.Alt, "Lock all moves"))
            {
                ulong f = UnlockCollection.GetMaskFor(gameStateManager.GameState.gameType == GameType.Arena, gameStateManager.GameState.storyProgress.Act == 0, gameStateManager.GameState.storyProgress.wonAndResetStory, exclusiveKunioRiki);
                foreach (Character c in GameState.GetAllPlayers(false))
                {
                    PlayerController pc = (PlayerController)c.controller;
                    pc.UnlockFlags = 0;
                    for (byte ci = 0; ci < (byte)CharacterType.End; ci++)
                    {
                        CharacterType t = pc.unlockCollection.GetNextAvailable((CharacterType)ci, f, 0x1);
                        Unlock u = pc.unlockCollection.GetHeroIfUnlockedLazyCreate(t);
                        if (u != null)
                        {
                            u.moveUnlockFlags = 0;
                        }
                    }
                }
            }

            // Ctrl+H sets every stat to 63 and the caps to the level-40 table entries, refills
            // stamina, energy and special power to those caps, then grants the XP for level 40.
            // The stamina of 63 set first is overwritten by the cap whenever a controller exists.
            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Gameplay, Keys.H, GlobalInput.Modifiers.Control, "Max stats"))
            {
                foreach (Character c in GameState.GetAllPlayers(false))
                {
                    c.stamina = 63;
                    PlayerController pc = (PlayerController)c.controller;
                    if (pc != null)
                    {
                        pc.attack = 63;
                        pc.agility = 63;
                        pc.defense = 63;
                        pc.weapon = 63;
                        pc.strength = 63;
                        pc.throwing = 63;
                        pc.willPower = 63;

                        pc.maxStamina = RPG.LevelCaps.LevelToMaxPower[40];
                        pc.maxEnergy = RPG.LevelCaps.LevelToMaxEnergy[40];
                        pc.maxSpecialPower = RPG.LevelCaps.LevelToMaxSpecialPower[40];
                        c.stamina = pc.maxStamina;
                        c.energy = pc.maxEnergy;
                        pc.specialPower = pc.maxSpecialPower;

                        pc.TryAddXp(gameStateManager.updateContext, RPG.GetXpForLevel(40), false);
                    }
                }
            }

            // Ctrl+L resets every stat to 15 with level-1 caps and refills to them. XP is written
            // straight to 0 rather than passed through TryAddXp.
            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Gameplay, Keys.L, GlobalInput.Modifiers.Control, "Base stats"))
            {
                foreach (Character c in GameState.GetAllPlayers(false))
                {
                    c.stamina = 15;
                    PlayerController pc = (PlayerController)c.controller;
                    if (pc != null)
                    {
                        pc.attack = 15;
                        pc.agility = 15;
                        pc.defense = 15;
                        pc.weapon = 15;
                        pc.strength = 15;
                        pc.throwing = 15;
                        pc.willPower = 15;

                        pc.maxStamina = RPG.LevelCaps.LevelToMaxPower[1];
                        pc.maxEnergy = RPG.LevelCaps.LevelToMaxEnergy[1];
                        pc.maxSpecialPower = RPG.LevelCaps.LevelToMaxSpecialPower[1];
                        c.stamina = pc.maxStamina;
                        c.energy = pc.maxEnergy;
                        pc.specialPower = pc.maxSpecialPower;

                        pc.xp = 0;
                    }
                }
            }

            // Ctrl+M gives the middle preset: stats of 39, level-20 caps, a refill, and the XP for
            // level 20.
            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Gameplay, Keys.M, GlobalInput.Modifiers.Control, "Medium stats"))
            {
                foreach (Character c in GameState.GetAllPlayers(false))
                {
                    c.stamina = 39;
                    PlayerController pc = (PlayerController)c.controller;
                    if (pc != null)
                    {
                        pc.attack = 39;
                        pc.agility = 39;
                        pc.defense = 39;
                        pc.weapon = 39;
                        pc.strength = 39;
                        pc.throwing = 39;
                        pc.willPower = 39;

                        pc.maxStamina = RPG.LevelCaps.LevelToMaxPower[20];
                        pc.maxEnergy = RPG.LevelCaps.LevelToMaxEnergy[20];
                        pc.maxSpecialPower = RPG.LevelCaps.LevelToMaxSpecialPower[20];
                        c.stamina = pc.maxStamina;
                        c.energy = pc.maxEnergy;
                        pc.specialPower = pc.maxSpecialPower;

                        pc.TryAddXp(gameStateManager.updateContext, RPG.GetXpForLevel(20), false);
                    }
                }
            }

            // Shift+M adds exactly the XP gap to the next level. At level 5, for example, it
            // grants GetXpForLevel(6) minus the current xp. Level 40 is treated as the cap and
            // left alone.
            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Gameplay, Keys.M, GlobalInput.Modifiers.Shift, "Level up"))
            {
                foreach (Character c in GameState.GetAllPlayers(false))
                {
                    PlayerController pc = (PlayerController)c.controller;
                    if (pc != null)
                    {
                        byte level = pc.Level;
                        if (level < 40)
                        {
                            pc.TryAddXp(gameStateManager.updateContext, RPG.GetXpForLevel((byte)(level + 1)) - pc.xp, false);
                        }
                    }
                }
            }

            // Shift+L passes a negative amount, the XP of the level below minus the current xp, to
            // TryAddXp. It only applies above level 1.
            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Gameplay, Keys.L, GlobalInput.Modifiers.Shift, "Level down"))
            {
                foreach (Character c in GameState.GetAllPlayers(false))
                {
                    PlayerController pc = (PlayerController)c.controller;
                    if (pc != null)
                    {
                        byte level = pc.Level;
                        if (level > 1)
                        {
                            pc.TryAddXp(gameStateManager.updateContext, RPG.GetXpForLevel((byte)(level - 1)) - pc.xp, false);
                        }
                    }
                }
            }

            SoundEffectManager.Update();

            // Ambient sound candidates are collected only while not dev-paused: every actor, the
            // shims that pass the filter below, the level behaviour itself, and the rain when it
            // is raining.
            if (!developerPause)
            {
                foreach (Actor a in GameState.actors)
                {
                    ambientSoundManager.AddPotentialAmbientSoundSourceToPending(a, gameCamera, playerBits);
                }

                bool day = GameState.storyProgress.clock.IsDay;

                // A missing boundary is stored as -1 and falls back to 0 or to the shim count.
                // With a background end of 3 and a foreground start of 10, shims 3 to 9 are always
                // added. Shims outside that range are skipped when they are tagged for day at
                // night, tagged for night by day, or have no position from TryGetShimPosition.
                int minimumSoundShim = GameState.currentLevel.backgroundShimsEndIndex > -1 ? GameState.currentLevel.backgroundShimsEndIndex : 0;
                int maximumSoundShim = GameState.currentLevel.foregroundShimsStartIndex > -1 ? GameState.currentLevel.foregroundShimsStartIndex : GameState.currentLevel.shims.Count;

                for (int i = 0; i < GameState.currentLevel.shims.Count; i++)
                {
                    Shim shim = GameState.currentLevel.shims[i];
                    Position shimPosition = shim.Position;

                    // Skip toggles etc. that weren't going to make a sound anyway (may fail for players but eh).
                    if (!(i >= minimumSoundShim && i < maximumSoundShim) && 
                        ((shim.tag == Shim.DAY_ID && !day) || (shim.tag == Shim.NIGHT_ID && day) || 
                        !GameState.currentLevelBehaviour.TryGetShimPosition(i, shim, out shimPosition)))
                    {
                        continue;
                    }

                    ambientSoundManager.AddPotentialAmbientSoundSourceToPending(shim, gameCamera, playerBits);
                }

                ambientSoundManager.AddPotentialAmbientSoundSourceToPending(GameState.currentLevelBehaviour, gameCamera, playerBits);

                if (GameState.currentLevelBehaviour.weatherType == WeatherType.Raining)
                {
                    ambientSoundManager.AddPotentialAmbientSoundSourceToPending(rainDrops, gameCamera, playerBits);
                }
            }

            // Reverb is on only while more than one sound effect slot is in use.
            bool reverb = SoundEffectManager.UsedSlots > 1;
            ambientSoundManager.Update(gameCamera, playerBits, reverb);

            // Only the music cue with this friendly name is set to not be cut; every other game
            // music is passed the opposite pair of flags.
            bool dontCutEndShimBossMusic = GameState.currentMusic != null && GameState.currentMusic.friendlyName == "cutscene_slick_escape_bg_cue"; // hack: standardise with RPC
            MusicManager.SetGameMusic(definitions.LocalGetSoundForMusicCue(GameState.currentMusic), !dontCutEndShimBossMusic, dontCutEndShimBossMusic);

            MusicManager.Update(gameTime.ElapsedGameTime);

            // The rumble countdown is reset to 20 on each frame where the window is active, no
            // screens are open, and the simulation frame counter moved since the last frame.
            // Otherwise it counts down to 0, so rumble fades out over 20 frames after a pause, a
            // menu or a stalled simulation.
            if (!IsActive || screenManager.Count > 0 || lastRumbleUpdateFrame == gameStateManager.GameState.frameCounter)
            {
                if (rumbleCountdown > 0)
                {
                    rumbleCountdown--;
                }
            }
            else
            {
                rumbleCountdown = 20;
            }
            lastRumbleUpdateFrame = gameStateManager.GameState.frameCounter;

            // Each of the four controllers vibrates only when rumble is enabled, the countdown is
            // running, the controller's bit is set in controllerUsage.playerBits, and it has a
            // local character.
            for (int i = 0; i < 4; i++)
            {
                PlayerIndex queryIndex = (PlayerIndex)i;
                Character character = GetLocalPlayerForControllerIndex(i);

                if (localSettings.rumble && rumbleCountdown > 0 && (controllerUsage.playerBits & (1 << i)) != 0 && character != null)
                {
                    // Clearing the disabled bit lets a later stop send exactly one SetVibration(0,
                    // 0) for this controller.
                    rumbleWasDisabledBits &= ~(1 << i);

                    PlayerController pc = null;
                    if (character != null)
                    {
                        pc = character.controller as PlayerController;
                    }

                    float low = 0;
                    float high = 0;
                    if (pc != null)
                    {
                        // The player's own rumble counters are divided by 20 and clamped.
                        low = (pc.lowRumble / 20f).Clamp();
                        high = (pc.highRumble / 20f).Clamp();
                    }

                    float low2 = (((float)gameStateManager.GameState.rumbleCountdownTime / 60f).MapFrom(0.5f, 0.8f)).Clamp();
                    float low3 = (((float)gameStateManager.GameState.thumpCountdownTime / 10f).MapFrom(0.1f, 0.8f)).Clamp();
                    IRumbleLevel rl = gameStateManager.GameState.currentLevelBehaviour as IRumbleLevel;
                    float low4 = rl != null ? rl.Rumble : 0f;
                    // The low motor sums the thump timer, half the rumble timer, the player's low
                    // rumble and any level rumble. The high motor takes the rumble timer minus the
                    // thump timer plus the player's high rumble. Both are clamped.
                    float low5 = (low3 + low2 * 0.5f + low + low4).Clamp();
                    float high2 = (low2 - low3 + high).Clamp();

                    // Scales both motors by the remaining countdown, so vibration winds down as
                    // the countdown drops toward 0.
                    float rumbleCountdownMultiplier = ((float)rumbleCountdown / 20f).MapFrom(0f, 0.8f).Clamp();

                    GamePad.SetVibration(queryIndex, low5 * rumbleCountdownMultiplier, high2 * rumbleCountdownMultiplier);
                }
                else if ((rumbleWasDisabledBits & (1 << i)) == 0)
                {
                    GamePad.SetVibration(queryIndex, 0, 0);
                    rumbleWasDisabledBits |= (1 << i);
                }
            }

            // A level change is detected by reference. The new level's rain or snow particles are
            // reset so particles from the previous level are cleared.
            if (!ReferenceEquals(lastLevel, GameState.currentLevel))
            {
                if (GameState.currentLevelBehaviour.weatherType == WeatherType.Raining)
                {
                    rainDrops.Reset();
                }
                if (GameState.currentLevelBehaviour.weatherType == WeatherType.Snowing)
                {
                    snowFlakes.Reset();
                }
                lastLevel = GameState.currentLevel;
            }

            // Do these here so that if we're in a cutscene or something we can watch the rain
            if (!developerPause)
            {
                // Weather steps the same number of times as the local simulation, so slow-motion
                // and fast-forward apply to it too. In network play updateFrequency stays 1.
                for (int i = 0; i < updateFrequency; i++)
                {
                    if (GameState.currentLevelBehaviour.weatherType == WeatherType.Raining)
                    {
                        rainDrops.Update(gameStateManager.GameState, gameStateManager.updateContext.physics, weatherRandom);
                        rainfallPlayer.Tick();
                    }
                    else if (GameState.currentLevelBehaviour.weatherType == WeatherType.Snowing)
                    {
                        snowFlakes.Update(gameStateManager.GameState, gameStateManager.updateContext.physics, weatherRandom);
                    }
                }
            }

            // B cycles the wanted level and wraps from Max to NotWanted. A random reason is picked
            // from Next() % 8 with a roll of 0 raised to 1, so the reason falls in 1 to 7. It is
            // reset to NotWanted when the level wraps.
            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Gameplay, Keys.B, "Wanted level", GameState.storyProgress.wantedLevel + " for " + GameState.storyProgress.wantedFor))
            {
                GameState.storyProgress.wantedLevel++;
                if (GameState.storyProgress.wantedLevel >= WantedLevel.Max)
                {
                    GameState.storyProgress.wantedLevel = WantedLevel.NotWanted;
                }
                if (GameState.storyProgress.wantedLevel != WantedLevel.NotWanted)
                {
                    int r = gameStateManager.updateContext.random.Next() % 8;
                    GameState.storyProgress.wantedFor = (WantedFor)Math.Max(1, r);
                }
                else
                {
                    GameState.storyProgress.wantedFor = WantedFor.NotWanted;
                }
            }

            GlobalInput.DevKey.Toggle(GlobalInput.DevModes.Gameplay, Keys.F, GlobalInput.Modifiers.Control, "Friendly fire", ref GameState.friendlyFire);
            GlobalInput.DevKey.Toggle(GlobalInput.DevModes.Gameplay, Keys.P, GlobalInput.Modifiers.Control, "Peaceful", ref GameState.peaceful);

            // Ctrl+. steps both language settings forward, wrapping ZhCn to EnUs. This relies on
            // those being the last and first values. The two settings step independently, so if
            // they differ they stay offset.
            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Display, Keys.OemPeriod, GlobalInput.Modifiers.Control, "Next language", GameState.language.ToString()))
            {
                if (localSettings.language != Language.ZhCn)
                {
                    localSettings.language++;
                }
                else
                {
                    localSettings.language = Language.EnUs;
                }

                if (GameState.language != Language.ZhCn)
                {
                    GameState.language++;
                }
                else
                {
                    GameState.language = Language.EnUs;
                }
            }

            // Ctrl+, steps both language settings backward, wrapping EnUs to ZhCn.
            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Display, Keys.OemComma, GlobalInput.Modifiers.Control, "Previous language", GameState.language.ToString()))
            {
                if (localSettings.language == Language.EnUs)
                {
                    localSettings.language = Language.ZhCn;
                }
                else
                {
                    localSettings.language--;
                }

                if (GameState.language == Language.EnUs)
                {
                    GameState.language = Language.ZhCn;
                }
                else
                {
                    GameState.language--;
                }
            }

            console.Update(gameTime.ElapsedGameTime.TotalSeconds);

            // Finds the first game menu raised for one of this machine's players; it is passed to
            // both the screen manager and the HUD.
            GameMenu gameRequest = gameStateManager.GameState.GetFirstLocalGameMenu(playerBits);

            // Captured before screenManager.Update runs, so HandleInput receives this earlier
            // value as well as whatever the update leaves in ScreenManager.lastInput.
            MultiInputState gameInput = ScreenManager.lastInput;

            if (screenManager != null)
            {
                screenManager.Update(gameRequest, gameTime, menuRootCamera);
            }

            hud.Update(gameRequest, gameTime, false, false);
            hud.HandleInput(gameRequest, ScreenManager.lastInput, gameInput);

            // Offline with a save loaded, the drop-in source is taken from the first player's
            // unlocks only; the loop breaks after one.
            if (!IsNetworkGame && localSettings.currentSave != null)
            {
                foreach (Character character in GameState.GetAllPlayers(true))
                {
                    PlayerController pc = (PlayerController)character.controller;
                    hud.SetDropInSource(pc.unlockCollection);
                    break;
                }
            }
            hud.UpdateDropIns(ScreenManager.lastInput, gameInput);
            if (!IsNetworkGame && localSettings.currentSave != null)
            {
                UpdateDropIns();
            }

            // F11 cycles the windowed zoom from 1 to 5 and wraps, scaling a 360x224 base. Zoom 3,
            // for example, gives 1080x672. It is ignored in full screen.
            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.All, Keys.F11, "Retro Window size"))
            {
                if (!graphics.IsFullScreen)
                {
                    if (zoom == 5)
                    {
                        zoom = 1;
                    }
                    else
                    {
                        zoom++;
                    }
                    graphics.PreferredBackBufferWidth = zoom * 360;
                    graphics.PreferredBackBufferHeight = zoom * 224;
                    graphics.ApplyChanges();
                    UpdateCameraWindows();
                }
            }

            // The label previews the next test resolution, with the same wrap to index 0 that the
            // handler then applies. After resizing, zoom and cameras are recalculated from the new
            // size.
            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.All, Keys.F11, GlobalInput.Modifiers.Shift, "Relevant Window size (next: " + testResolutions[testResolutionIndex + 1 == testResolutions.Count ? 0 : testResolutionIndex + 1].Item1 + "x" + testResolutions[testResolutionIndex + 1 == testResolutions.Count ? 0 : testResolutionIndex + 1].Item2 + ")"))
            {
                if (!graphics.IsFullScreen)
                {
                    if (testResolutionIndex == testResolutions.Count - 1)
                    {
                        testResolutionIndex = 0;
                    }
                    else
                    {
                        testResolutionIndex++;
                    }
                    graphics.PreferredBackBufferWidth = testResolutions[testResolutionIndex].Item1;
                    graphics.PreferredBackBufferHeight = testResolutions[testResolutionIndex].Item2;
                    graphics.ApplyChanges();

                    RecalculateZoomAndUpdateCameras();

                }
            }

            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.All, Keys.F11, GlobalInput.Modifiers.Control, "Full screen"))
            {
                graphics.ToggleFullScreen();
            }

            // Ctrl+Shift+Alt+F12 throws on purpose to crash the game.
            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.All, Keys.F12, GlobalInput.Modifiers.Shift | GlobalInput.Modifiers.Control | GlobalInput.Modifiers.Alt, "Faceplant"))
            {
                // Please never do this in release :)
                throw new Exception("Faceplant!");
            }

            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Display, Keys.OemSemicolon, "Show HUD", showHud ? "on" : "off"))
            {
                showHud = !showHud;
                UpdateCameraWindows();
            }

            // Turning split cameras on also forces game drawing on; turning them off leaves
            // forceGameDraw as it is.
            if (GlobalInput.DevKey.WentDown(GlobalInput.DevModes.Display, Keys.OemSemicolon, GlobalInput.Modifiers.Shift, "Show menu and game separately", debugSplitCameras ? "on" : "off"))
            {
                debugSplitCameras = !debugSplitCameras;
                if (debugSplitCameras)
                {
                    forceGameDraw = true;
                }
                UpdateCameraWindows();
            }

            GlobalInput.DevKey.Toggle(GlobalInput.DevModes.Display, Keys.M, GlobalInput.Modifiers.Control, "Force Game Draw", ref forceGameDraw);

            GlobalInput.DevKey.Toggle(GlobalInput.DevModes.Display, Keys.OemSemicolon, GlobalInput.Modifiers.Control, "30 FPS Mode", ref fake30FPS);
            // The cycle flips every frame, so with 30 FPS mode on, drawing is suppressed on every
            // other frame.
            fake30FPSCycle = !fake30FPSCycle;

            if (fake30FPS && fake30FPSCycle)
            {
                SuppressDraw();
            }

            achievementTracker.storage.Update();

            // Checked last, and only in rollback games: a localized disconnect reason from the
            // network triggers NetworkPanic after the rest of the frame has run.
            if (network != null && rollbackDriver != null && network.LocalisedDisconnectReason != null)
            {
                NetworkPanic(network.LocalisedDisconnectReason);
            }
        }

        #endregion Game State, Game Loop
    }
}
