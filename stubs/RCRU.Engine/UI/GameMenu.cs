namespace RCRU.Engine.UI
{
	public class GameMenu
	{
	}
}
