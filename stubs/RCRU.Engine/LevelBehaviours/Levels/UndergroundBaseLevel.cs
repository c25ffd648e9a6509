// Stand-in for the RCRU engine: the level whose self-destruct countdown flashes the screen.
using RCRU.Engine.Levels;

namespace RCRU.Engine.LevelBehaviours.Levels
{
	public class UndergroundBaseLevel : LevelBehaviour
	{
	}
}
