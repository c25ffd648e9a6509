// The game's server entry for a lobby found through Steam or Galaxy.
using Common;
using RCRU.Engine;

namespace RCRU.Configuration
{
	internal class SteamGalaxyServerEntry : ServerEntry
	{
		public SteamGalaxyLobbyInfo lobbyInfo;

		public SteamGalaxyServerEntry(Definitions definitions, Language language) : base(definitions, language)
		{
		}
	}
}
