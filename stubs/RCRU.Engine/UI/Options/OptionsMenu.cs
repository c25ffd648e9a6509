namespace RCRU.Engine.UI.Options
{
	public class OptionsMenu : IGameMenuHost
	{
	}
}
