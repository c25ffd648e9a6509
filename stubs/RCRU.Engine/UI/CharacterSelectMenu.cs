namespace RCRU.Engine.UI
{
	public class CharacterSelectMenu : IGameMenuHost
	{
	}
}
