namespace RCRU.Engine
{
	public enum WantedLevel
	{
	}
}
