// Stand-in for the RCRU engine: a player's buttons and one player's input this frame against the last.
using fwd.rollback;

namespace RCRU.Engine
{
	public enum PlayerButton
	{
		Up,
		Down,
		Left,
		Right,
		Punch,
		Kick,
		Jump,
		Grab,
		Block,
		Special,
		Use,
		Select,
		Start,
	}

	public struct PlayerInput
	{
		public const int ButtonCount = (int)PlayerButton.Start + 1;

		public InputState last, current;

		public PlayerInput(InputState last, InputState current)
		{
			this.last = last;
			this.current = current;
		}

		public bool WentDown(PlayerButton button)
		{
			uint bit = 1u << (int)button;
			return (current.buttons & bit) != 0 && (last.buttons & bit) == 0;
		}

		public bool WentDownDirection(PlayerButton direction)
		{
			return WentDown(direction);
		}

		public bool AnythingWentDown()
		{
			return (current.buttons & ~last.buttons) != 0;
		}
	}
}
