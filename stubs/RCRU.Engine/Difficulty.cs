namespace RCRU.Engine
{
	public enum Difficulty
	{
	}
}
