// Stand-in for Steamworks.NET: the Steam client calls the game makes. Steam is never signed in here, so lookups come back empty and requests never start.
namespace Steamworks
{
	public static class SteamAPI
	{
		public static void RunCallbacks()
		{
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() => CSteamID.Nil;
	}

	public static class SteamApps
	{
		public static bool BIsDlcInstalled(AppId_t appID) => false;
	}

	public static class SteamMatchmaking
	{
		public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers) => SteamAPICall_t.Invalid;

		public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby) => SteamAPICall_t.Invalid;

		public static void LeaveLobby(CSteamID steamIDLobby)
		{
		}

		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) => false;

		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) => string.Empty;

		public static CSteamID GetLobbyOwner(CSteamID steamIDLobby) => CSteamID.Nil;

		public static bool SendLobbyChatMsg(CSteamID steamIDLobby, byte[] pvMsgBody, int cubMsgBody) => false;

		public static int GetLobbyChatEntry(CSteamID steamIDLobby, int iChatID, out CSteamID pSteamIDUser, byte[] pvData, int cubData, out EChatEntryType peChatEntryType)
		{
			pSteamIDUser = CSteamID.Nil;
			peChatEntryType = default;
			return 0;
		}
	}
}
