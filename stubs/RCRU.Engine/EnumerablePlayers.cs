namespace RCRU.Engine
{
	public struct EnumerablePlayers
	{
	}
}
