namespace RCRU.Engine.LocalData
{
	public class SaveGame
	{
	}
}
