// Stand-in for the RCRU engine: builds each frame's player inputs from the keyboard and gamepads through the chosen profiles.
using Common;
using fwd.rollback;
using RCRU.Engine.LocalData;

namespace RCRU.Engine
{
	public interface IRumbleLevel
	{
		float Rumble { get; }
	}

	public static class InputMapping
	{
		public static int devModeKeyboardTarget;

		private static InputBindings defaultBindings;
		// Buttons a local menu read while the game (the caller that reports controller usage) got none: the game gets them
		// only once they are let go, so leaving the menu is no new press in the game.
		private static readonly uint[] heldByMenu = new uint[4];

		// In a local menu the game gets no input: the menu reads it.
		public static MultiInputState GetMultiInputState(LocalSettings localSettings, bool isInLocalMenu, ControllerUsage controllerUsage = null)
		{
			var state = new MultiInputState();
			InputBindings bindings = localSettings?.inputBindings;
			if (bindings == null)
			{
				if (defaultBindings == null)
				{
					defaultBindings = new InputBindings();
					defaultBindings.SetDefaultKeyboardProfiles();
					defaultBindings.SetDefaultGamepadProfiles();
				}
				bindings = defaultBindings;
			}
			int connected = 0;
			KeyboardProfile keyboard = bindings.GetKeyboardProfile();
			for (int i = 0; i < 4; i++)
			{
				uint buttons = 0;
				GamePadProfile gamePad = bindings.GetGamePadProfile(i);
				if (GlobalInput.Input.gamePads[i].IsConnected)
				{
					connected |= 1 << i;
					if (gamePad != null)
						buttons |= gamePad.Read(GlobalInput.Input.gamePads[i]);
				}
				if (i == devModeKeyboardTarget && keyboard != null)
					buttons |= keyboard.Read(GlobalInput.Input.keyboard);
				if (controllerUsage != null)
					heldByMenu[i] = isInLocalMenu ? buttons : heldByMenu[i] & buttons;
				if (!isInLocalMenu)
					state[i] = new InputState(controllerUsage != null ? buttons & ~heldByMenu[i] : buttons);
			}
			if (controllerUsage != null)
				controllerUsage.playerBits = connected;
			return state;
		}
	}
}
