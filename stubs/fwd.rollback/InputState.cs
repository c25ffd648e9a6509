// Stand-in for the fwd.rollback library: one input source's buttons for one frame, one bit a button.
namespace fwd.rollback
{
	public struct InputState
	{
		public uint buttons;

		public InputState(uint buttons)
		{
			this.buttons = buttons;
		}
	}
}
