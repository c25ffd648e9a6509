// The game's platform helpers: the signed-in player's name and the lobby type each platform is asked for.
using Galaxy.Api;
using RCRU.Engine;
using Steamworks;

namespace RCRU
{
	internal static class PlatformHelpers
	{
		/// <summary>
		/// Steam takes precedence: the Galaxy name is read only when Steam is unavailable and
		/// Galaxy is online, and with neither the result is null, which PlayerNameOrEmpty turns
		/// into an empty string.
		/// </summary>
		public static string PlayerName => SteamIntegration.Available ? SteamIntegration.PlayerName : GalaxyIntegration.Online ? GalaxyIntegration.PlayerName : null;

		public static string PlayerNameOrEmpty => PlayerName ?? string.Empty;

		/// <summary>
		/// Only the two SteamOrGalaxy kinds map to a shared lobby; any other NetworkGameType value
		/// becomes a private lobby, as in AsGalaxyLobbyType.
		/// </summary>
		public static ELobbyType AsSteamLobbyType(this NetworkGameType networkGameType)
		{
			switch (networkGameType)
			{
				case NetworkGameType.SteamOrGalaxyFriendsOnly:
					return ELobbyType.k_ELobbyTypeFriendsOnly;
				case NetworkGameType.SteamOrGalaxyPublic:
					return ELobbyType.k_ELobbyTypePublic;
				default:
					return ELobbyType.k_ELobbyTypePrivate;
			}
		}

		public static LobbyType AsGalaxyLobbyType(this NetworkGameType networkGameType)
		{
			switch (networkGameType)
			{
				case NetworkGameType.SteamOrGalaxyFriendsOnly:
					return LobbyType.LOBBY_TYPE_FRIENDS_ONLY;
				case NetworkGameType.SteamOrGalaxyPublic:
					return LobbyType.LOBBY_TYPE_PUBLIC;
				default:
					return LobbyType.LOBBY_TYPE_PRIVATE;
			}
		}
	}
}
