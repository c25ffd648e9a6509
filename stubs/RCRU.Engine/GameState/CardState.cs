// Stand-in for the RCRU engine: the states of the character card on the pause screen.
namespace RCRU.Engine
{
	public enum CardState
	{
		Idle,
		Flip,
		IdleReverse,
		FlipReverse,
		Selecting,
	}
}
