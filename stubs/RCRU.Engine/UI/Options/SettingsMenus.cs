// Stand-in for the game engine's settings menus: audio volumes, and gameplay (language, typing speed, friendly fire) for this machine's settings or for the running game.
using System;
using System.Linq;
using Common;
using Pixel3D;
using RCRU.Engine.Audio;
using RCRU.Engine.LocalData;

namespace RCRU.Engine.UI.Options
{
	public abstract class SettingsMenu : ListMenuHost
	{
		protected SettingsMenu(GameMenu gameMenu, IGameMenuHost parent) : base(gameMenu, parent, new Position(-174, 183, 0), 348, 150)
		{
		}

		// The last item is Back.
		public override bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			if (itemIndex == GetCount(definitions) - 1)
			{
				ExitToParentMenu(context, audioPlayer);
			}
			else
			{
				ChangeValue(context, itemIndex, 1, audioPlayer);
			}
			return false;
		}

		protected static T Cycle<T>(T value, int direction) where T : struct, Enum
		{
			var values = ((T[])Enum.GetValues(typeof(T))).Distinct().ToArray();
			int index = Array.IndexOf(values, value);
			return values[((index < 0 ? 0 : index) + direction + values.Length) % values.Length];
		}
	}

	public class AudioSettingsMenu : SettingsMenu
	{
		private static readonly string[] Items = { "Music volume", "Sound volume", "Back" };

		private LocalSettings settings;

		public AudioSettingsMenu(GameMenu gameMenu, OptionsMenu parent) : base(gameMenu, parent)
		{
		}

		protected override string TitleSymbol => "Audio";

		public override int GetCount(Definitions definitions) => Items.Length;

		protected override string GetLabel(int itemIndex, Definitions definitions, Language language) => Text(definitions, Items[itemIndex], language);

		public override void Update(IReadOnlyContext context, Definitions definitions)
		{
			context.TryGetLocalSettings(out settings);
		}

		protected override string GetValue(int itemIndex, Definitions definitions, Language language)
		{
			if (itemIndex > 1)
			{
				return null;
			}
			return settings == null ? "-" : ((int)Math.Round((itemIndex == 0 ? settings.musicVolume : settings.sfxVolume) * 10)).ToString();
		}

		protected override void ChangeValue(IReadOnlyContext context, int itemIndex, int direction, IAudioPlayer audioPlayer)
		{
			if (!context.TryGetLocalSettings(out settings) || itemIndex > 1)
			{
				return;
			}
			float volume = Math.Max(0, Math.Min(10, (int)Math.Round((itemIndex == 0 ? settings.musicVolume : settings.sfxVolume) * 10) + direction)) / 10f;
			if (itemIndex == 0)
			{
				MusicManager.Volume = settings.musicVolume = volume;
			}
			else
			{
				SafeSoundEffect.SoundEffectVolume = settings.sfxVolume = volume;
			}
			settings.WriteToFile();
		}
	}

	// Language, typing speed and friendly fire; the local menu keeps them in this machine's settings, the simulation one in the running game.
	public class LocalGameplaySettingsMenu : SettingsMenu
	{
		protected static readonly string[] Items = { "Language", "Typing speed", "Friendly fire", "Back" };

		protected Language language;
		protected TypingSpeed typingSpeed;
		protected bool friendlyFire;

		public LocalGameplaySettingsMenu(GameMenu gameMenu, IGameMenuHost parent, Language language, TypingSpeed typingSpeed, bool friendlyFire) : base(gameMenu, parent)
		{
			this.language = language;
			this.typingSpeed = typingSpeed;
			this.friendlyFire = friendlyFire;
		}

		protected override string TitleSymbol => "Gameplay";

		public override int GetCount(Definitions definitions) => Items.Length;

		protected override string GetLabel(int itemIndex, Definitions definitions, Language language) => Text(definitions, Items[itemIndex], language);

		protected override string GetValue(int itemIndex, Definitions definitions, Language language)
		{
			switch (itemIndex)
			{
				case 0:
					return Text(definitions, this.language.ToString(), language);
				case 1:
					return Text(definitions, typingSpeed.ToString(), language);
				case 2:
					return OnOff(definitions, friendlyFire, language);
			}
			return null;
		}

		protected override void ChangeValue(IReadOnlyContext context, int itemIndex, int direction, IAudioPlayer audioPlayer)
		{
			switch (itemIndex)
			{
				case 0:
					language = Cycle(language, direction);
					break;
				case 1:
					typingSpeed = Cycle(typingSpeed, direction);
					break;
				case 2:
					friendlyFire = !friendlyFire;
					break;
			}
			Store(context);
		}

		protected virtual void Store(IReadOnlyContext context)
		{
			if (context.TryGetLocalSettings(out LocalSettings settings))
			{
				settings.language = language;
				settings.typeSpeed = typingSpeed;
				settings.friendlyFire = friendlyFire;
				settings.WriteToFile();
			}
		}
	}

	public class SimulationGameplaySettingsMenu : LocalGameplaySettingsMenu
	{
		private bool loaded;

		public SimulationGameplaySettingsMenu(GameMenu gameMenu, IGameMenuHost parent) : base(gameMenu, parent, Language.EnUs, TypingSpeed.Normal, false)
		{
		}

		public override void Update(IReadOnlyContext context, Definitions definitions)
		{
			var gameState = context.GameState;
			if (!loaded && gameState != null)
			{
				language = gameState.language;
				typingSpeed = (TypingSpeed)gameState.typeSpeed;
				friendlyFire = gameState.friendlyFire;
				loaded = true;
			}
		}

		protected override void Store(IReadOnlyContext context)
		{
			var gameState = context.GameState;
			gameState.language = language;
			gameState.typeSpeed = (byte)typingSpeed;
			gameState.friendlyFire = friendlyFire;
		}
	}
}
