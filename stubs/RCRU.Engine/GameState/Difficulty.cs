// Stand-in for the RCRU engine: the difficulty levels (Count means "not fixed").
namespace RCRU.Engine
{
	public enum Difficulty
	{
		Easy,
		Normal,
		Hard,
		Count,
	}
}
