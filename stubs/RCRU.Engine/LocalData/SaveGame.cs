// Stand-in for the game engine's save games: story progress, unlocks and chosen characters, one file a save in Saves/ beside the executable.
using System;
using System.Collections.Generic;
using System.IO;
using Common;
using RCRU.Engine.Story;
using RCRU.Engine.Unlocks;

namespace RCRU.Engine.LocalData
{
	public class SaveGame
	{
		public static readonly string SavesDirectory = Path.Combine(AppContext.BaseDirectory, "Saves");
		private const string Extension = ".sav";
		// Names sort by age: a stamp, and "_2"... for more saves made in the same second.

		[NonSerialized] public string filename;
		public UnlockCollection unlocks = new UnlockCollection();
		public StoryProgress storyProgress = new StoryProgress();
		public SelectedCharacter[] selectedCharacters = new SelectedCharacter[4];
		public string lastLevelBehaviour;
		public int storyPercentComplete;

		public SelectedCharacter FirstSelectedCharacterOrDefault
		{
			get
			{
				foreach (SelectedCharacter selected in selectedCharacters)
				{
					if (selected.Valid)
					{
						return selected;
					}
				}
				return new SelectedCharacter(CharacterType.Alex);
			}
		}

		public static SaveGame NewGame(Definitions definitions, Language language, bool beta, bool exclusiveKunioRiki)
		{
			var save = new SaveGame();
			string stamp = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss");
			save.filename = stamp + Extension;
			for (int i = 2; File.Exists(Path.Combine(SavesDirectory, save.filename)); i++)
			{
				save.filename = stamp + "_" + i + Extension;
			}
			save.selectedCharacters[0] = new SelectedCharacter(CharacterType.Alex);
			save.storyProgress.lastLevel = definitions?.levels[Definitions.FirstStoryLevelName];
			save.lastLevelBehaviour = LevelSymbol(Definitions.FirstStoryLevelName);
			return save;
		}

		public static SaveGame ReadFromFile(Definitions definitions, string filename, bool exclusiveKunioRiki)
		{
			var save = NewGame(definitions, Language.EnUs, false, exclusiveKunioRiki);
			FieldText.ReadFile(Path.Combine(SavesDirectory, filename), save, definitions);
			save.filename = filename;
			return save;
		}

		public static List<SaveGame> LoadSaveGamePreviews(Definitions definitions)
		{
			var saves = new List<SaveGame>();
			if (!Directory.Exists(SavesDirectory))
			{
				return saves;
			}
			string[] files = Directory.GetFiles(SavesDirectory, "*" + Extension);
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				try
				{
					saves.Add(ReadFromFile(definitions, Path.GetFileName(file), false));
				}
				catch (Exception e)
				{
					Log.Current.Error("Could not read save game " + file, e);
				}
			}
			return saves;
		}

		public void WriteToFile(Definitions definitions)
		{
			try
			{
				FieldText.WriteFile(Path.Combine(SavesDirectory, filename), this, definitions);
			}
			catch (Exception e)
			{
				Log.Current.Error("Could not write save game " + filename, e);
			}
		}

		private static string LevelSymbol(string levelName)
		{
			return levelName?.Substring(levelName.LastIndexOf('\\') + 1);
		}

		public static void SaveLocally(IReadOnlyContext context, RCRUGameState state, Definitions definitions)
		{
			if (!context.TryGetLocalSettings(out LocalSettings localSettings) || localSettings.currentSave == null)
			{
				return;
			}
			SaveGame save = localSettings.currentSave;
			save.storyProgress = state.storyProgress;
			save.unlocks = state.unlocks;
			for (int i = 0; i < save.selectedCharacters.Length; i++)
			{
				var player = state.GetPlayerIncludeInactive(i);
				save.selectedCharacters[i] = player == null ? default(SelectedCharacter) : new SelectedCharacter(player.Type, player.skinIndex);
			}
			var level = state.currentLevel ?? state.storyProgress.lastLevel;
			string levelName = definitions.GetLevelName(level);
			if (levelName != null && !levelName.StartsWith("uilevels") && !level.IsDefinedAsAnArena)
			{
				state.storyProgress.lastLevel = level;
				save.lastLevelBehaviour = LevelSymbol(levelName);
			}
			save.WriteToFile(definitions);
		}
	}
}
