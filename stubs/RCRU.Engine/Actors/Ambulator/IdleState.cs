// Stand-in for the RCRU engine: the state of a character standing still.
namespace RCRU.Engine.Actors.Ambulator
{
	public class IdleState : State
	{
	}
}
