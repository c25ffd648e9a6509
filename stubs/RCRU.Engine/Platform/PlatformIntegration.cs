// Stand-in for the game engine's Steam and GOG Galaxy sign-in. Each is off (never signed in) unless its environment variable,
// RCRU_STEAM_USER or RCRU_GALAXY_USER, names the user signed in on this instance; the lobbies are LocalLobbies on this machine.
namespace RCRU.Engine
{
	public static class SteamIntegration
	{
		static LocalLobbies user;

		internal static LocalLobbies User => LocalLobbies.SignIn(ref user, "RCRU_STEAM_USER", "steam");

		public static bool Available => User != null;

		public static string PlayerName => User?.name;
	}

	public static class GalaxyIntegration
	{
		static LocalLobbies user;

		internal static LocalLobbies User => LocalLobbies.SignIn(ref user, "RCRU_GALAXY_USER", "galaxy");

		public static bool InUse => User != null;

		public static bool Ready => InUse;

		public static bool Online => InUse;

		public static string PlayerName => User?.name;

		public static void Update()
		{
			Galaxy.Api.GalaxyInstance.RunListeners();
		}
	}
}
