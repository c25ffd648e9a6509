// Stand-in for the RCRU engine: keyboard and gamepad profiles, which map keys and pad buttons to a player's buttons.
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;

namespace RCRU.Engine
{
	public class KeyboardProfile
	{
		public string name;
		public Keys[][] keys = new Keys[PlayerInput.ButtonCount][];

		public KeyboardProfile(string name)
		{
			this.name = name;
			for (int i = 0; i < keys.Length; i++)
				keys[i] = new Keys[0];
		}

		public static KeyboardProfile CreateDefault(string name)
		{
			var p = new KeyboardProfile(name);
			p.keys[(int)PlayerButton.Up] = new[] { Keys.Up };
			p.keys[(int)PlayerButton.Down] = new[] { Keys.Down };
			p.keys[(int)PlayerButton.Left] = new[] { Keys.Left };
			p.keys[(int)PlayerButton.Right] = new[] { Keys.Right };
			p.keys[(int)PlayerButton.Punch] = new[] { Keys.Z, Keys.Enter };
			p.keys[(int)PlayerButton.Kick] = new[] { Keys.X, Keys.Escape };
			p.keys[(int)PlayerButton.Jump] = new[] { Keys.C };
			p.keys[(int)PlayerButton.Grab] = new[] { Keys.V };
			p.keys[(int)PlayerButton.Block] = new[] { Keys.A };
			p.keys[(int)PlayerButton.Special] = new[] { Keys.S };
			p.keys[(int)PlayerButton.Use] = new[] { Keys.D };
			p.keys[(int)PlayerButton.Select] = new[] { Keys.Tab };
			p.keys[(int)PlayerButton.Start] = new[] { Keys.Space };
			return p;
		}

		public KeyboardProfile Clone()
		{
			var p = new KeyboardProfile(name);
			for (int i = 0; i < keys.Length; i++)
				p.keys[i] = (Keys[])keys[i].Clone();
			return p;
		}

		public uint Read(KeyboardState state)
		{
			uint bits = 0;
			for (int i = 0; i < keys.Length; i++)
			{
				if (keys[i].Any(state.IsKeyDown))
					bits |= 1u << i;
			}
			return bits;
		}
	}

	public class GamePadProfile
	{
		public string name;
		public Buttons[] buttons = new Buttons[PlayerInput.ButtonCount];

		public GamePadProfile(string name)
		{
			this.name = name;
		}

		public static GamePadProfile CreateDefault(string name)
		{
			var p = new GamePadProfile(name);
			p.buttons[(int)PlayerButton.Up] = Buttons.DPadUp | Buttons.LeftThumbstickUp;
			p.buttons[(int)PlayerButton.Down] = Buttons.DPadDown | Buttons.LeftThumbstickDown;
			p.buttons[(int)PlayerButton.Left] = Buttons.DPadLeft | Buttons.LeftThumbstickLeft;
			p.buttons[(int)PlayerButton.Right] = Buttons.DPadRight | Buttons.LeftThumbstickRight;
			p.buttons[(int)PlayerButton.Punch] = Buttons.X;
			p.buttons[(int)PlayerButton.Kick] = Buttons.B;
			p.buttons[(int)PlayerButton.Jump] = Buttons.A;
			p.buttons[(int)PlayerButton.Grab] = Buttons.Y;
			p.buttons[(int)PlayerButton.Block] = Buttons.RightTrigger;
			p.buttons[(int)PlayerButton.Special] = Buttons.RightShoulder;
			p.buttons[(int)PlayerButton.Use] = Buttons.LeftTrigger;
			p.buttons[(int)PlayerButton.Select] = Buttons.LeftShoulder | Buttons.Back;
			p.buttons[(int)PlayerButton.Start] = Buttons.Start;
			return p;
		}

		public GamePadProfile Clone()
		{
			var p = new GamePadProfile(name);
			buttons.CopyTo(p.buttons, 0);
			return p;
		}

		public uint Read(GamePadState state)
		{
			uint bits = 0;
			for (int i = 0; i < buttons.Length; i++)
			{
				for (uint b = 1; b != 0 && b <= (uint)buttons[i]; b <<= 1)
				{
					if (((uint)buttons[i] & b) != 0 && state.IsButtonDown((Buttons)b))
					{
						bits |= 1u << i;
						break;
					}
				}
			}
			return bits;
		}
	}
}
