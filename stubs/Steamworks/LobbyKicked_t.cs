namespace Steamworks
{
	public struct LobbyKicked_t
	{
	}
}
