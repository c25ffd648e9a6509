// The game's Steam and Galaxy lobby searches. No platform is ever signed in here, so each search ends as soon as it starts, with no lobbies.
using System.Collections.Generic;
using Common;

namespace RCRU
{
	internal abstract class LobbyListRequest : ISteamGalaxyLobbyRequest
	{
		protected readonly string versionString;
		protected readonly string definitionHashString;
		private readonly List<SteamGalaxyLobbyInfo> results = new List<SteamGalaxyLobbyInfo>();

		protected LobbyListRequest(string versionString, string definitionHashString)
		{
			this.versionString = versionString;
			this.definitionHashString = definitionHashString;
		}

		public bool Working { get; private set; }

		public ReadOnlyList<SteamGalaxyLobbyInfo> Results => new ReadOnlyList<SteamGalaxyLobbyInfo>(results);

		public void Start()
		{
			results.Clear();
			Working = false;
		}

		public void Dispose()
		{
			results.Clear();
			Working = false;
		}
	}

	internal class SteamPublicLobbyListRequest : LobbyListRequest
	{
		public SteamPublicLobbyListRequest(string versionString, string definitionHashString) : base(versionString, definitionHashString)
		{
		}
	}

	internal class SteamFriendLobbyListRequest : LobbyListRequest
	{
		public SteamFriendLobbyListRequest(string versionString, string definitionHashString) : base(versionString, definitionHashString)
		{
		}
	}

	internal class GalaxyPublicLobbyListRequest : LobbyListRequest
	{
		public GalaxyPublicLobbyListRequest(string versionString, string definitionHashString) : base(versionString, definitionHashString)
		{
		}
	}
}
