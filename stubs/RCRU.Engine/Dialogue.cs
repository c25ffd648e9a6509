namespace RCRU.Engine
{
	public struct Dialogue
	{
	}
}
