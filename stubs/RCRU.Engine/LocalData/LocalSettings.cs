// Stand-in for the game engine's local settings: graphics, audio, language and gameplay choices, kept in settings.txt beside the executable.
using System;
using System.IO;
using Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RCRU.Engine.LocalData
{
	public enum TypingSpeed : byte
	{
		Slow,
		Normal,
		Fast,
	}

	public enum SaveMode
	{
		Local,
		OnlineHost,
		OnlineJoin,
	}

	public class LocalSettings
	{
		private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "settings.txt");

		public string playerName;
		public Language language = Language.EnUs;
		public ushort screenWidth;
		public ushort screenHeight;
		public bool isFullScreen;
		public bool vsync = true;
		public sbyte retrosity = -1;
		public bool displayDamage = true;
		public float musicVolume = 1f;
		public float sfxVolume = 1f;
		public TypingSpeed typeSpeed = TypingSpeed.Normal;
		public bool friendlyFire;
		public bool rumble = true;

		[NonSerialized] public InputBindings inputBindings;
		[NonSerialized] public SaveGame currentSave;
		[NonSerialized] public SaveMode currentSaveMode;
		[NonSerialized] public int localPlayerBits;
		[NonSerialized] public SpriteFont defaultFont;

		public event Action BeforeGraphicsStateChanged;
		public event Action GraphicsStateChanged;

		private readonly GraphicsDeviceManager graphics;

		public LocalSettings(GraphicsDeviceManager graphics)
		{
			this.graphics = graphics;
		}

		public static LocalSettings ReadFromFile(GraphicsDeviceManager graphics)
		{
			if (!File.Exists(FilePath))
			{
				return null;
			}
			var settings = new LocalSettings(graphics);
			FieldText.ReadFile(FilePath, settings, null);
			if (graphics != null)
			{
				graphics.SynchronizeWithVerticalRetrace = settings.vsync;
			}
			return settings;
		}

		public static void WriteBadFile(Exception exception)
		{
			Log.Current.Error("Could not read " + FilePath + "; it is kept as " + FilePath + ".bad", exception);
			if (File.Exists(FilePath))
			{
				File.Copy(FilePath, FilePath + ".bad", true);
			}
		}

		public void WriteToFile()
		{
			try
			{
				FieldText.WriteFile(FilePath, this, null);
			}
			catch (Exception e)
			{
				Log.Current.Error("Could not write " + FilePath, e);
			}
		}

		public void ApplyGraphicsChanges()
		{
			BeforeGraphicsStateChanged?.Invoke();
			if (graphics != null)
			{
				graphics.IsFullScreen = isFullScreen;
				graphics.PreferredBackBufferWidth = screenWidth;
				graphics.PreferredBackBufferHeight = screenHeight;
				graphics.SynchronizeWithVerticalRetrace = vsync;
				graphics.ApplyChanges();
			}
			GraphicsStateChanged?.Invoke();
		}

		public void SetFirstRunDefaultGraphicsSettings()
		{
			DisplayMode display = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
			int zoom = Math.Max(1, Math.Min((display.Width * 4 / 5) / 360, (display.Height * 4 / 5) / 224));
			isFullScreen = false;
			screenWidth = (ushort)(360 * zoom);
			screenHeight = (ushort)(224 * zoom);
		}
	}
}
