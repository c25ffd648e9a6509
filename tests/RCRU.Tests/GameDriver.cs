using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using RCRU.Screens;
using Xunit;

namespace RCRU.Tests
{
	/// <summary>
	/// Runs the real game frame by frame (under Xvfb) and presses keys through MonoGame's own keyboard list.
	/// </summary>
	public sealed class GameDriver : IDisposable
	{
		/// <summary>
		/// MonoGame reads the pressed keys from this private static list, so adding a key here is
		/// holding it down.
		/// </summary>
		private static List<Keys> keyboard => (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

		public readonly RCRUGame game;
		public bool exited;
		/// <summary>Runs after each game frame (a second network instance stepped beside the game, say).</summary>
		public Action AfterEachFrame;

		public GameDriver(params string[] args) : this(true, args)
		{
		}

		/// <summary>clearLocalFiles false starts the game on the files an earlier game wrote, as a restart does.</summary>
		public GameDriver(bool clearLocalFiles, params string[] args)
		{
			if (clearLocalFiles)
				ClearLocalFiles();
			game = new RCRUGame(args);
			// One frame is run at once, so GraphicsDevice and the window exist before a test reads
			// them.
			game.RunOneFrame();
		}

		public static void ClearLocalFiles()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			// The game reads these files at start. Deleting them means each game starts from its
			// defaults.
			foreach (string file in new[] { "settings.txt", "inputbindings.txt", "servers.txt" })
				File.Delete(Path.Combine(dir, file));
			if (Directory.Exists(Path.Combine(dir, "Saves")))
				Directory.Delete(Path.Combine(dir, "Saves"), true);
		}

		public ScreenManager Screens => (ScreenManager)typeof(RCRUGame).GetField("screenManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);

		public IEnumerable<GameScreen> AllScreens => (IEnumerable<GameScreen>)typeof(ScreenManager).GetField("screens", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Screens);

		/// <summary>
		/// Screens that are exiting are skipped. The result is null when the top remaining screen
		/// isn't a T.
		/// </summary>
		public T Top<T>() where T : class => AllScreens.LastOrDefault(s => !s.IsExiting) as T;

		public void Step(int frames = 1)
		{
			// Stepping stops once the game has asked to exit, even if frames are left.
			for (int i = 0; i < frames && !exited; i++)
			{
				// No window manager gives the window focus under Xvfb: the game is told it is active, as a player's window is.
				var platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
				platform.GetType().GetProperty("IsActive").SetValue(platform, true);
				game.Tick();
				AfterEachFrame?.Invoke();
				// Game.Exit asks the platform to end its run loop, which these ticks stand in for.
				exited = (int)platform.GetType().GetField("_isExiting", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(platform) > 0;
			}
		}

		/// <summary>Steps until the condition holds; fails after the given number of frames.</summary>
		public void StepUntil(Func<bool> condition, int frames = 1200)
		{
			for (int i = 0; i < frames && !condition(); i++)
				Step();
			// The condition is checked once more after the loop, so a state reached on the very
			// last frame still passes.
			Assert.True(condition(), "the game did not get there in " + frames + " frames");
		}

		public void Press(params Keys[] keys)
		{
			foreach (Keys key in keys)
			{
				keyboard.Add(key);
				// Each key is held 2 frames and released for 8, so the game sees a distinct press
				// and release before the next key.
				Step(2);
				keyboard.Remove(key);
				Step(8);
			}
		}

		public void StepToTitle()
		{
			StepUntil(() => Screens != null && Top<TitleScreen>() != null && !Top<TitleScreen>().IsExiting, 2400);
			// 150 more frames pass after the title is up before any input.
			Step(150);
		}

		public void Dispose()
		{
			// The keyboard list is static; clearing it keeps a held key from reaching the next
			// game.
			keyboard.Clear();
			game.Dispose();
		}
	}
}
