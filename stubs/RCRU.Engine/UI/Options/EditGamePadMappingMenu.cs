namespace RCRU.Engine.UI.Options
{
	public class EditGamePadMappingMenu
	{
	}
}
