namespace Steamworks
{
	public struct LobbyChatUpdate_t
	{
	}
}
