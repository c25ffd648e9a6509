namespace RCRU.Engine
{
	public enum GameType
	{
	}
}
