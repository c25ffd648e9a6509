namespace RCRU.Engine.Actors
{
	public class Character
	{
	}
}
