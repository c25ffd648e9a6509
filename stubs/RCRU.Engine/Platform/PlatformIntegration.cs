// Stand-in for the game engine's Steam and GOG Galaxy sign-in: neither platform is ever signed in here.
namespace RCRU.Engine
{
	public static class SteamIntegration
	{
		public static bool Available => false;

		public static string PlayerName => null;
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
