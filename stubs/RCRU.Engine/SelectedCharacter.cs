namespace RCRU.Engine
{
	public struct SelectedCharacter
	{
	}
}
