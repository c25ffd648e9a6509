// Stand-in for the game engine's definitions: the game's data. Strings come from Content/strings.txt; art sets are blank and levels are empty rooms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Common;
using Microsoft.Xna.Framework.Graphics;
using Pixel3D;
using Pixel3D.Animations;
using RCRU.Engine.AssetManagement;
using RCRU.Engine.Audio;

namespace RCRU.Engine
{
	public class Definitions
	{
		public const string StringsFilePath = "Content/strings.txt";
		private const string VeryBoringLevelName = "levels\\very-boring";
		internal const string FirstStoryLevelName = "levels\\school-yard";

		private readonly Dictionary<string, List<string>> strings = new Dictionary<string, List<string>>();
		[NonSerialized] private readonly Dictionary<string, Cue> cues = new Dictionary<string, Cue>();
		[NonSerialized] private readonly Random random = new Random();

		public readonly AnimationSet hud = new AnimationSet();
		public readonly AnimationSet effects = new AnimationSet();
		public readonly AnimationSet food = new AnimationSet();
		public readonly AnimationSet alex = new AnimationSet();
		public readonly AnimationSet tombstone = new AnimationSet();
		public readonly AnimationSet titleIn = new AnimationSet();
		public readonly AnimationSet titleIdle = new AnimationSet();
		public readonly AnimationSet bumperScreens = new AnimationSet();
		public readonly AnimationSet saveGameScreen = new AnimationSet();
		public readonly AnimationSet optionsScreen = new AnimationSet();
		public readonly AnimationSet characterSelectScreen = new AnimationSet();
		public readonly AnimationSet arenaSelectScreen = new AnimationSet();
		public readonly AnimationSet lobbyScreen = new AnimationSet();
		public readonly AnimationSet pauseScreen = new AnimationSet();
		public readonly AnimationSet gameOverScreen = new AnimationSet();
		public readonly ShadowSet characterShadow = new ShadowSet();
		public readonly AnimationFrame[] damageNumbers = new AnimationFrame[10];

		public readonly Dictionary<string, Levels.Level> levels = new Dictionary<string, Levels.Level>();
		public readonly Levels.Level VeryBoringLevel = new Levels.Level(VeryBoringLevelName);
		public readonly string MissingLevelName = "???";

		internal Definitions()
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringsFilePath);
			if (File.Exists(path))
			{
				foreach (string line in File.ReadAllLines(path))
				{
					int tab = line.IndexOf('\t');
					if (tab > 0)
					{
						string symbol = line.Substring(0, tab);
						if (!strings.TryGetValue(symbol, out List<string> texts))
						{
							strings[symbol] = texts = new List<string>();
						}
						texts.Add(line.Substring(tab + 1).Replace("\\n", "\n"));
					}
				}
			}
			for (int i = 0; i < damageNumbers.Length; i++)
			{
				damageNumbers[i] = hud.DefaultAnimation.Frames[0];
			}
			levels[VeryBoringLevelName] = VeryBoringLevel;
			foreach (string name in new[] { "uilevels\\game-setup", FirstStoryLevelName, "arenas\\gym", "arenas\\rooftop" })
			{
				levels[name] = new Levels.Level(name, name.StartsWith("arenas"));
			}
		}

		public static Task<Definitions> Create(IServiceProvider services, GraphicsDevice graphicsDevice, Task stateProvider, Task moveTable,
			Task imageBundleManager, Task traits, out Task<AssetManager> assetManagerTask, out Task<byte[][]> readAudioPackageTask)
		{
			assetManagerTask = Task.FromResult(new AssetManager());
			readAudioPackageTask = Task.FromResult(new byte[0][]);
			return Task.Run(() => new Definitions());
		}

		public string GetSingleString(string symbol, Language language)
		{
			return symbol != null && strings.TryGetValue(symbol, out List<string> texts) ? texts[0] : symbol;
		}

		public string GetSingleString(TagSet tags, Language language)
		{
			return tags == null ? null : GetSingleString(tags.ToString(), language);
		}

		public string GetSingleStringUppercase(string symbol, Language language)
		{
			return GetSingleString(symbol, language)?.ToUpperInvariant();
		}

		internal string GetRandomString(string symbol, Language language)
		{
			if (symbol != null && strings.TryGetValue(symbol, out List<string> texts))
			{
				lock (random)
				{
					return texts[random.Next(texts.Count)];
				}
			}
			return symbol;
		}

		internal string GetLevelName(Levels.Level level)
		{
			foreach (KeyValuePair<string, Levels.Level> entry in levels)
			{
				if (entry.Value == level)
				{
					return entry.Key;
				}
			}
			return null;
		}

		public static string GetSymbol(CharacterType characterType)
		{
			return characterType.ToString();
		}

		public string GetCharacterClassTags(CharacterType characterType)
		{
			return GetSymbol(characterType);
		}

		public Animation GetCharacterHead(CharacterType characterType, int skinIndex)
		{
			return alex[Symbols.Head];
		}

		public Cue GetCue(string name)
		{
			if (name == null)
			{
				return null;
			}
			lock (cues)
			{
				if (!cues.TryGetValue(name, out Cue cue))
				{
					cues[name] = cue = new Cue(name);
				}
				return cue;
			}
		}

		public SafeSoundEffect GetSound(Cue cue, int index)
		{
			return cue == null || cue.sounds.Length == 0 ? null : cue.sounds[index % cue.sounds.Length];
		}

		public SafeSoundEffect LocalGetSoundForMusicCue(Cue cue)
		{
			return GetSound(cue, 0);
		}
	}
}
