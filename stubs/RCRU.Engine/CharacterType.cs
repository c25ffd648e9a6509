namespace RCRU.Engine
{
	public enum CharacterType
	{
	}
}
