// Stand-in for the RCRU engine: the state of a game - level, players, pause menus, dialogue and story - stepped once a frame (no fighting, AI or story scripting); a level draws as a plain room with a marker per character.
using System;
using System.Collections.Generic;
using Common;
using fwd.rollback;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Pixel3D;
using Pixel3D.Animations;
using Pixel3D.Sorting;
using RCRU.Engine.Actors;
using RCRU.Engine.Audio;
using RCRU.Engine.Controllers;
using RCRU.Engine.Levels;
using RCRU.Engine.LocalData;
using RCRU.Engine.Story;
using RCRU.Engine.UI;
using RCRU.Engine.Unlocks;

namespace RCRU.Engine
{
	public class RCRUGameState
	{
		private const int RoomHeight = 120, RoomDepth = 100;
		private static readonly Color[] PlayerColors = { Color.Red, Color.RoyalBlue, Color.LimeGreen, Color.Gold };

		public readonly Definitions definitions;
		public readonly List<Actor> actors = new List<Actor>();
		private readonly Character[] players = new Character[4];
		public readonly List<PauseMenu> pauseMenus = new List<PauseMenu>();
		public StoryProgress storyProgress;
		public UnlockCollection unlocks;
		public GameType gameType;
		public Levels.Level currentLevel, lastArenaLevel;
		public LevelBehaviour currentLevelBehaviour;
		public ArenaState arenaState = new ArenaState();
		public Cue currentMusic;
		public int frameCounter;
		public int rumbleCountdownTime, thumpCountdownTime;
		public int teleportTimer;
		public Language language;
		public byte typeSpeed = (byte)TypingSpeed.Normal;
		public bool friendlyFire, peaceful, beta, exclusiveWeapons, exclusiveKunioRiki, exclusiveOst, devKeyShowDamage, alwaysWeather, storyOnRails, networkedGame;
		public Difficulty fixedDifficulty = Difficulty.Count;
		public readonly XorShift random = new XorShift();
		public readonly DialogueManager dialogue = new DialogueManager(), tickerDialogue = new DialogueManager();
		public Actor fullScreenEffect;
		public WantedFor lastWantedFor;
		public bool coachShouldTrigger;
		public readonly bool[] playerDowned = new bool[4];
		public short wantedWarningTimer;
		public int wantedTicks, wantedScrollTicks;
		public AnimationPlayer breakingNews, live;

		public RCRUGameState(SaveGame save, Definitions definitions)
		{
			this.definitions = definitions;
			storyProgress = save != null && save.storyProgress != null ? save.storyProgress : new StoryProgress();
			unlocks = save != null && save.unlocks != null ? save.unlocks : new UnlockCollection();
			currentLevel = definitions != null ? definitions.VeryBoringLevel : new Levels.Level();
			currentLevelBehaviour = currentLevel.CreateBehaviour(this);
			if (save != null && save.selectedCharacters != null && save.selectedCharacters.Length > 0 && save.selectedCharacters[0].Valid)
			{
				AddPlayer(0, unlocks, save.selectedCharacters[0].characterType, save.selectedCharacters[0].skinIndex);
			}
		}

		public bool SimulationPausedByPlayers
		{
			get { return !networkedGame && pauseMenus.Count > 0; }
		}

		public bool HasPendingTeleport
		{
			get { return false; }
		}

		public EnumerablePlayers GetAllPlayers(bool onlyActivePlayers)
		{
			return new EnumerablePlayers(players, onlyActivePlayers);
		}

		public Character GetPlayerIncludeInactive(int playerIndex)
		{
			return playerIndex >= 0 && playerIndex < players.Length ? players[playerIndex] : null;
		}

		public bool IsPlayerTeleporting(Character character)
		{
			return false;
		}

		public void AddPlayer(int playerIndex, UnlockCollection unlockCollection, CharacterType type, int skinIndex)
		{
			RemovePlayer(playerIndex);
			var selected = new SelectedCharacter(type, (byte)skinIndex);
			var player = new Character(type, (byte)skinIndex, selected.GetAnimationSet(definitions), new PlayerController(playerIndex, unlockCollection ?? unlocks));
			player.customName = GetCustomName(type);
			player.position = currentLevel.GetSpawn(storyProgress.lastLevelTargetSpawn, playerIndex);
			players[playerIndex] = player;
			actors.Add(player);
		}

		public void RemovePlayer(int playerIndex)
		{
			var player = players[playerIndex];
			if (player != null)
			{
				pauseMenus.RemoveAll(m => m.playerInControl == player.controller);
				actors.Remove(player);
				players[playerIndex] = null;
			}
		}

		public void ChangePlayer(UpdateContext context, int playerIndex, AnimationSet animationSet)
		{
			var player = players[playerIndex];
			if (player != null)
			{
				player.animationSet = animationSet;
				player.Type = SelectedCharacter.GetCharacterType(animationSet, player.Type);
				player.customName = GetCustomName(player.Type);
			}
		}

		public string GetCustomName(CharacterType type)
		{
			var hero = unlocks.GetHeroIfUnlockedLazyCreate(type);
			return hero != null && !string.IsNullOrEmpty(hero.customName) ? hero.customName : type.ToString();
		}

		public void SetCustomName(CharacterType type, string name)
		{
			unlocks.Unlock(type);
			unlocks.GetHeroIfUnlockedLazyCreate(type).customName = name;
			foreach (var player in players)
			{
				if (player != null && player.Type == type)
				{
					player.customName = name;
				}
			}
		}

		public void UnlockForEveryone(CharacterType type)
		{
			unlocks.Unlock(type);
			foreach (var player in players)
			{
				if (player != null)
				{
					((PlayerController)player.controller).unlockCollection.Unlock(type);
				}
			}
		}

		public PauseMenu GetPauseMenuControlledBy(PlayerController controller)
		{
			return controller == null ? null : pauseMenus.Find(m => m.playerInControl == controller);
		}

		public GameMenu GetFirstLocalGameMenu(int localPlayerBits)
		{
			for (int i = 0; i < players.Length; i++)
			{
				var pauseMenu = (localPlayerBits & (1 << i)) != 0 && players[i] != null ? GetPauseMenuControlledBy(players[i].controller as PlayerController) : null;
				if (pauseMenu != null && pauseMenu.gameMenu != null)
				{
					return pauseMenu.gameMenu;
				}
			}
			if (currentLevelBehaviour.popupMenu != null)
			{
				return currentLevelBehaviour.popupMenu;
			}
			var menuLevel = currentLevelBehaviour as LevelBehaviours.MenuLevel;
			return menuLevel != null ? menuLevel.gameMenu : null;
		}

		public void FillUpdateContextNoInput(UpdateContext context, bool isPrediction = false, bool isMenuContext = false)
		{
			context.GameState = this;
			context.isPrediction = isPrediction;
			context.isMenuContext = isMenuContext;
			context.SetInput(default(MultiInputState), default(MultiInputState));
		}

		public void SetAsCurrentLevel(Levels.Level level, string spawn, UpdateContext context)
		{
			currentLevel = level ?? definitions.VeryBoringLevel;
			currentLevelBehaviour = currentLevel.CreateBehaviour(this);
			pauseMenus.Clear();
			if (currentLevel.IsDefinedAsAnArena)
			{
				gameType = GameType.Arena;
				lastArenaLevel = currentLevel;
			}
			else if (!currentLevelBehaviour.IsMenuLevel)
			{
				storyProgress.lastLevel = currentLevel;
				storyProgress.lastLevelTargetSpawn = spawn;
			}
			actors.RemoveAll(a => a is Character c && !c.IsPlayer);
			for (int i = 0; i < players.Length; i++)
			{
				if (players[i] != null)
				{
					players[i].position = currentLevel.GetSpawn(spawn, i);
				}
				var cpu = currentLevel.IsDefinedAsAnArena ? arenaState.GetCpuPlayer(this, i) : null;
				if (cpu != null)
				{
					cpu.cpuPlayerIndex = (sbyte)i;
					cpu.position = currentLevel.GetSpawn(spawn, i);
					actors.Add(cpu);
				}
			}
		}

		public void Update(UpdateContext context)
		{
			frameCounter++;
			UpdatePauseMenus(context);
			if (SimulationPausedByPlayers)
			{
				return;
			}
			dialogue.Tick(this, (TypingSpeed)typeSpeed);
			tickerDialogue.Tick(this, (TypingSpeed)typeSpeed);
			if (!currentLevelBehaviour.IsMenuLevel && !currentLevel.IsDefinedAsAnArena)
			{
				storyProgress.clock.Tick();
			}
			currentLevelBehaviour.Update(context);
		}

		private void UpdatePauseMenus(UpdateContext context)
		{
			var audioPlayer = context.audioPlayer;
			pauseMenus.RemoveAll(m => m.gameMenu == null);
			for (int i = 0; i < players.Length; i++)
			{
				var controller = players[i] != null ? players[i].controller as PlayerController : null;
				if (controller == null)
				{
					continue;
				}
				var input = context.AllPlayerInputs[i];
				var pauseMenu = GetPauseMenuControlledBy(controller);
				if (pauseMenu == null)
				{
					if (input.WentDown(PlayerButton.Start) && !currentLevelBehaviour.IsMenuLevel)
					{
						pauseMenus.Add(new PauseMenu(controller, currentLevel.IsDefinedAsAnArena));
						audioPlayer?.PlayCueGlobal(CueName.NavPositiveSound, players[i]);
					}
				}
				else if (input.WentDown(PlayerButton.Start) && pauseMenu.gameMenu.host is PauseMenu)
				{
					pauseMenus.Remove(pauseMenu);
					audioPlayer?.PlayCueGlobal(CueName.NavNegativeSound, players[i]);
				}
				else
				{
					pauseMenu.gameMenu.HandleInput(context, definitions, audioPlayer, context.loc);
					if (pauseMenu.gameMenu != null)
					{
						pauseMenu.gameMenu.Update(context, definitions);
					}
				}
			}
			pauseMenus.RemoveAll(m => m.gameMenu == null);
		}

		public void RegisterForDrawing(SortedDrawList sortedDrawList, ShadowCasterList shadowCasterList, SmoothingManager smoothingManager)
		{
		}

		public void Draw(Camera camera, GraphicsDevice graphicsDevice, CustomDrawContext drawContext, SortedDrawList sortedDrawList, ShadowCasterList shadowCasterList, bool displayDamage, Delegate sortRemovedEdgeHandler, SmoothingManager smoothingManager)
		{
			if (currentLevelBehaviour.IsMenuLevel)
			{
				return;
			}
			var room = currentLevel.cameraBounds;
			drawContext.Begin(camera, shadowCasterList);
			drawContext.DrawFilledRectangle(new Vector2(room.Left, -RoomHeight - RoomDepth), new Vector2(room.Width, RoomHeight), new Color(24, 24, 40));
			drawContext.DrawFilledRectangle(new Vector2(room.Left, -RoomDepth), new Vector2(room.Width, RoomDepth), new Color(48, 48, 56));
			foreach (Actor actor in actors)
			{
				var character = actor as Character;
				if (character == null)
				{
					continue;
				}
				var feet = character.position.ToDisplay;
				var pc = character.controller as PlayerController;
				var color = pc == null ? Color.Gray : PlayerColors[pc.playerIndex & 3];
				drawContext.DrawFilledRectangle(new Vector2(feet.X - 6, feet.Y - 30), new Vector2(12, 30), character.AllDead ? Color.DarkGray : color);
				if (drawContext.defaultFont != null)
				{
					var width = drawContext.defaultFont.MeasureString(character.Name).X;
					drawContext.DrawString(drawContext.defaultFont, character.Name, new Vector2((int)(feet.X - width / 2), feet.Y - 44), Color.White);
				}
			}
			drawContext.End();
		}
	}
}
