using RCRU.Engine;

namespace RCRU
{
	/// <summary>
	/// A game lobby found through Steam or Galaxy.
	/// </summary>
	internal class SteamGalaxyLobbyInfo
	{
		public ulong id;
		public bool steam;
		public string name;
		public bool wrongVersion;
		public DiscoveryData discoveryData;
	}
}
