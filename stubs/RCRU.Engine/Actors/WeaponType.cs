// Stand-in for the RCRU engine: the kinds of weapon, and the sides characters fight for.
namespace RCRU.Engine.Actors
{
	public enum WeaponType
	{
		Bat,
		Chain,
		Pipe,
		Knife,
	}

	public enum Team
	{
		Good,
		Evil,
		Neutral,
	}
}
