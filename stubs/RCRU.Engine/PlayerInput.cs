namespace RCRU.Engine
{
	public struct PlayerInput
	{
	}
}
