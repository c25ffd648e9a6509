namespace Steamworks
{
	public struct CSteamID
	{
	}
}
