namespace RCRU.Engine.Unlocks
{
	public class UnlockCollection
	{
	}
}
