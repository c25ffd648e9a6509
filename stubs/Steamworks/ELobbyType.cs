namespace Steamworks
{
	public enum ELobbyType
	{
	}
}
