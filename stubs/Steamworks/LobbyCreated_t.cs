namespace Steamworks
{
	public struct LobbyCreated_t
	{
	}
}
