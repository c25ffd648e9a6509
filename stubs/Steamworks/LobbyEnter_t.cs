namespace Steamworks
{
	public struct LobbyEnter_t
	{
	}
}
