// Stand-in for the maker's Common library: global keyboard, mouse, gamepad and typed-character input, and the developer keys.
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Common
{
	public static class GlobalInput
	{
		public enum DevModes
		{
			None,
			Gameplay,
			Display,
			Network,
			All,
		}

		[Flags]
		public enum Modifiers
		{
			None = 0,
			Shift = 1,
			Control = 2,
			Alt = 4,
		}

		public static class SignalChar
		{
			public const char Home = (char)14, ArrowLeft = (char)15, ArrowUp = (char)16, ArrowRight = (char)17, ArrowDown = (char)18;
			public const char End = (char)19, PageUp = (char)20, PageDown = (char)21, Insert = (char)22, Delete = (char)24;
		}

		public static class Input
		{
			internal static KeyboardState keyboard, lastKeyboard;
			internal static readonly GamePadState[] gamePads = new GamePadState[4], lastGamePads = new GamePadState[4];
			private static MouseState mouse;
			private static readonly Queue<char> characters = new Queue<char>();
			internal static bool characterInput;

			public static void Update(bool isActive)
			{
				lastKeyboard = keyboard;
				keyboard = isActive ? Keyboard.GetState() : default(KeyboardState);
				mouse = isActive ? Mouse.GetState() : new MouseState(mouse.X, mouse.Y, 0, 0, 0, 0, 0, 0);
				for (int i = 0; i < gamePads.Length; i++)
				{
					lastGamePads[i] = gamePads[i];
					gamePads[i] = isActive ? GamePad.GetState(i) : default(GamePadState);
				}
			}

			public static bool IsKeyDown(Keys key) => keyboard.IsKeyDown(key);

			public static bool KeyWentDown(Keys key) => keyboard.IsKeyDown(key) && !lastKeyboard.IsKeyDown(key);

			public static bool Shift => IsKeyDown(Keys.LeftShift) || IsKeyDown(Keys.RightShift);

			public static bool Control => IsKeyDown(Keys.LeftControl) || IsKeyDown(Keys.RightControl);

			public static bool Alt => IsKeyDown(Keys.LeftAlt) || IsKeyDown(Keys.RightAlt);

			public static Point MousePosition => new Point(mouse.X, mouse.Y);

			public static bool IsLeftMouseDown => mouse.LeftButton == ButtonState.Pressed;

			// playerIndex -1 (no player chosen) accepts any gamepad.
			public static bool GamePadButtonWentDown(int playerIndex, Buttons button)
			{
				for (int i = 0; i < gamePads.Length; i++)
				{
					if ((playerIndex == i || playerIndex < 0) && gamePads[i].IsButtonDown(button) && !lastGamePads[i].IsButtonDown(button))
						return true;
				}
				return false;
			}

			public static void StartCharacterInput()
			{
				characters.Clear();
				characterInput = true;
			}

			public static void EndCharacterInput()
			{
				characterInput = false;
				characters.Clear();
			}

			public static void EnqueueCharacter(char c)
			{
				if (characterInput)
					characters.Enqueue(c);
			}

			public static char GetNextCharacter()
			{
				return characters.Count > 0 ? characters.Dequeue() : '\0';
			}
		}

		// The ` key (outside text entry) steps through the developer modes; keys registered for DevModes.All work in every mode.
		public static class DevMode
		{
			public static DevModes Current;

			public static void Update()
			{
				if (!Input.characterInput && Input.KeyWentDown(Keys.OemTilde))
					Current = Current == DevModes.Network ? DevModes.None : Current + 1;
			}
		}

		public static class DevKey
		{
			private static readonly List<string> help = new List<string>();

			public static bool ShowHelp => DevMode.Current != DevModes.None && Input.IsKeyDown(Keys.F1);

			public static void StartFrame()
			{
				help.Clear();
			}

			public static bool WentDown(DevModes mode, Keys key, string description, string value = null)
			{
				return WentDown(mode, key, Modifiers.None, description, value);
			}

			public static bool WentDown(DevModes mode, Keys key, Modifiers modifiers, string description, string value = null)
			{
				if (mode != DevModes.All && (mode != DevMode.Current || mode == DevModes.None))
					return false;
				help.Add((modifiers == Modifiers.None ? "" : modifiers.ToString().Replace(", ", "+") + "+") + key + "  " + description + (value == null ? "" : ": " + value));
				Modifiers held = (Input.Shift ? Modifiers.Shift : 0) | (Input.Control ? Modifiers.Control : 0) | (Input.Alt ? Modifiers.Alt : 0);
				return held == modifiers && Input.KeyWentDown(key);
			}

			public static void Toggle(DevModes mode, Keys key, string description, ref bool value)
			{
				Toggle(mode, key, Modifiers.None, description, ref value);
			}

			public static void Toggle(DevModes mode, Keys key, Modifiers modifiers, string description, ref bool value)
			{
				if (WentDown(mode, key, modifiers, description, value ? "on" : "off"))
					value = !value;
			}

			public static string GenerateHelpText()
			{
				var text = new StringBuilder("Developer mode: " + DevMode.Current + " (` changes)\n");
				foreach (string line in help)
					text.AppendLine(line);
				return text.ToString();
			}
		}

		public static class Gamepad
		{
		}
	}
}
