namespace RCRU.Engine.Actors
{
	public enum WeaponType
	{
	}
}
