namespace RCRU.Engine.UI
{
	public class CharacterGrid
	{
	}
}
