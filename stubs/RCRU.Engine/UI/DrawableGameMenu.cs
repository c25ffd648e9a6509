namespace RCRU.Engine.UI
{
	public class DrawableGameMenu
	{
	}
}
