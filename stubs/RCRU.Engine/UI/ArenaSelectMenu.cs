namespace RCRU.Engine.UI
{
	public class ArenaSelectMenu
	{
	}
}
