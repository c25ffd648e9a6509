namespace RCRU.Engine
{
	public class RCRUGameState
	{
	}
}
