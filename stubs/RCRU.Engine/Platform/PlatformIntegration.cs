// Stand-in for the game engine's Steam and GOG Galaxy sign-in. Steam is off (never signed in) unless the environment variable
// RCRU_STEAM_USER names the user signed in on this instance; its lobbies are LocalLobbies on this machine. Galaxy is never signed in.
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
		public static bool InUse => false;

		public static bool Ready => false;

		public static bool Online => false;

		public static string PlayerName => null;

		public static void Update()
		{
		}
	}
}
