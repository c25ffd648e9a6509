// Stand-in for the RCRU engine: the keyboard and gamepad profiles and which ones are chosen, kept in inputbindings.txt beside the executable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Input;

namespace RCRU.Engine
{
	public class InputBindings
	{
		public static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "inputbindings.txt");

		public int KeyboardProfileIndex = -1;
		public int[] GamePadProfileIndices = { -1, -1, -1, -1 };
		public List<KeyboardProfile> KeyboardProfiles = new List<KeyboardProfile>();
		public List<GamePadProfile> GamePadProfiles = new List<GamePadProfile>();

		public void SetDefaultKeyboardProfiles()
		{
			KeyboardProfiles.Clear();
			KeyboardProfiles.Add(KeyboardProfile.CreateDefault("Keyboard"));
			KeyboardProfileIndex = 0;
		}

		public void SetDefaultGamepadProfiles()
		{
			GamePadProfiles.Clear();
			GamePadProfiles.Add(GamePadProfile.CreateDefault("Gamepad"));
			for (int i = 0; i < GamePadProfileIndices.Length; i++)
				GamePadProfileIndices[i] = 0;
		}

		public KeyboardProfile GetKeyboardProfile()
		{
			return KeyboardProfileIndex >= 0 && KeyboardProfileIndex < KeyboardProfiles.Count ? KeyboardProfiles[KeyboardProfileIndex] : null;
		}

		public GamePadProfile GetGamePadProfile(int playerIndex)
		{
			int index = GamePadProfileIndices[playerIndex];
			return index >= 0 && index < GamePadProfiles.Count ? GamePadProfiles[index] : null;
		}

		// Lines: "keyboard<TAB>index", "gamepads<TAB>i i i i", then "keyboard profile<TAB>name" or "gamepad profile<TAB>name",
		// each followed by "<button><TAB><keys or pad buttons>" lines.
		public void WriteToFileAndSync()
		{
			var lines = new List<string>();
			lines.Add("keyboard\t" + KeyboardProfileIndex);
			lines.Add("gamepads\t" + string.Join(" ", GamePadProfileIndices));
			foreach (var p in KeyboardProfiles)
			{
				lines.Add("keyboard profile\t" + p.name);
				for (int i = 0; i < p.keys.Length; i++)
					lines.Add((PlayerButton)i + "\t" + string.Join(", ", p.keys[i]));
			}
			foreach (var p in GamePadProfiles)
			{
				lines.Add("gamepad profile\t" + p.name);
				for (int i = 0; i < p.buttons.Length; i++)
					lines.Add((PlayerButton)i + "\t" + p.buttons[i]);
			}
			try
			{
				File.WriteAllLines(FilePath, lines);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Could not write " + FilePath + ": " + e.Message);
			}
		}

		public static InputBindings ReadFromFileAndSync()
		{
			if (!File.Exists(FilePath))
				return null;
			try
			{
				var bindings = new InputBindings();
				KeyboardProfile keyboard = null;
				GamePadProfile gamePad = null;
				foreach (string line in File.ReadAllLines(FilePath))
				{
					string[] parts = line.Split('\t');
					string value = parts.Length > 1 ? parts[1] : "";
					switch (parts[0])
					{
						case "":
							break;
						case "keyboard":
							bindings.KeyboardProfileIndex = int.Parse(value);
							break;
						case "gamepads":
							bindings.GamePadProfileIndices = value.Split(' ').Select(int.Parse).ToArray();
							break;
						case "keyboard profile":
							bindings.KeyboardProfiles.Add(keyboard = new KeyboardProfile(value));
							gamePad = null;
							break;
						case "gamepad profile":
							bindings.GamePadProfiles.Add(gamePad = new GamePadProfile(value));
							keyboard = null;
							break;
						default:
							int button = (int)Enum.Parse<PlayerButton>(parts[0]);
							if (keyboard != null)
								keyboard.keys[button] = value.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(k => Enum.Parse<Keys>(k.Trim())).ToArray();
							else if (gamePad != null)
								gamePad.buttons[button] = Enum.Parse<Buttons>(value);
							break;
					}
				}
				if (bindings.GamePadProfileIndices.Length != 4)
					return null;
				return bindings;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Could not read " + FilePath + ": " + e.Message);
				return null;
			}
		}
	}
}
