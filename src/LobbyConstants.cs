/*
 * Declares two enumerations and a class of string key constants. Enum members number from zero in
 * declaration order, so reordering them changes their integer values.
 */
using System.Diagnostics.CodeAnalysis;
using Common;

namespace RCRU
{
	internal enum ScreenEffect
	{
		None,
		CRT,
		LCD,
	}

	public enum NetworkGameType
	{
		Local,
		LanOnly,
		Internet,
		SteamOrGalaxyInviteOnly,
		SteamOrGalaxyFriendsOnly,
		SteamOrGalaxyPublic,
		XBoxLiveMatchmaking,
		XBoxLiveSearch,
		PSNLiveMatchmaking,
	}

	internal static class LobbyConstants
	{
		public const string netver = "netver";
		public const string defhash = "defhash";
		public const string gameName = "name";
		public const string gameData = "data";
	}
}
