namespace Steamworks
{
	public struct LobbyChatMsg_t
	{
	}
}
