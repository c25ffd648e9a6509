namespace RCRU.Engine.UI
{
	public enum TransitionDirection
	{
	}
}
