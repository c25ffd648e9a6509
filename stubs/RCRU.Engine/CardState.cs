namespace RCRU.Engine
{
	public enum CardState
	{
	}
}
