// Stand-in for Steamworks.NET: the Steam client calls the game makes. Signed in (SteamIntegration.Available), the lobby calls act on
// the lobbies of this machine (LocalLobbies) and their answers and callbacks come in RunCallbacks; signed out, lookups come back empty
// and requests never start.
using System;
using System.Collections.Generic;
using System.Linq;
using RCRU.Engine;

namespace Steamworks
{
	public static class SteamAPI
	{
		static ulong calls;
		static readonly Queue<(ulong call, object answer)> answers = new Queue<(ulong, object)>();
		internal static readonly Dictionary<ulong, Action<object>> waiting = new Dictionary<ulong, Action<object>>();

		/// <summary>A call whose answer comes in the next RunCallbacks.</summary>
		internal static SteamAPICall_t Answer(object answer)
		{
			answers.Enqueue((++calls, answer));
			return new SteamAPICall_t(calls);
		}

		public static void RunCallbacks()
		{
			var user = SteamIntegration.User;
			if (user == null)
				return;
			while (answers.Count > 0)
			{
				var (call, answer) = answers.Dequeue();
				if (waiting.Remove(call, out var dispatch))
					dispatch(answer);
			}
			foreach (var e in user.Poll())
			{
				if (e.change == LocalLobbies.Change.Message)
					Callback<LobbyChatMsg_t>.Dispatch(new LobbyChatMsg_t { m_ulSteamIDLobby = e.lobby, m_ulSteamIDUser = e.user, m_eChatEntryType = (byte)EChatEntryType.k_EChatEntryTypeChatMsg, m_iChatID = (uint)e.message });
				else
					Callback<LobbyChatUpdate_t>.Dispatch(new LobbyChatUpdate_t { m_ulSteamIDLobby = e.lobby, m_ulSteamIDUserChanged = e.user, m_ulSteamIDMakingChange = e.user, m_rgfChatMemberStateChange = (uint)e.change });
			}
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() => new CSteamID(SteamIntegration.User?.user ?? 0);
	}

	public static class SteamApps
	{
		/// <summary>
		/// Always false in this stub, unlike Steamworks, which reports whether the DLC is
		/// installed.
		/// </summary>
		public static bool BIsDlcInstalled(AppId_t appID) => false;
	}

	// Every other user on this machine is a friend; the lobby a friend plays in is the friends-only one it is in (public lobbies are
	// found through the lobby list).
	public static class SteamFriends
	{
		static List<(ulong user, ulong lobby)> Friends(LocalLobbies me) => me == null ? new List<(ulong, ulong)>()
			: me.Lobbies().Where(l => l.type == (int)ELobbyType.k_ELobbyTypeFriendsOnly).SelectMany(l => me.Members(l.lobby).Select(m => (m, l.lobby))).Where(f => f.m != me.user).ToList();

		/// <summary>
		/// The flags are ignored in this stub: every other member of a friends-only lobby counts,
		/// whatever the flags ask for.
		/// </summary>
		public static int GetFriendCount(EFriendFlags iFriendFlags) => Friends(SteamIntegration.User).Count;

		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) => new CSteamID(Friends(SteamIntegration.User).ElementAtOrDefault(iFriend).user);

		public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
		{
			pFriendGameInfo = new FriendGameInfo_t { m_steamIDLobby = new CSteamID(Friends(SteamIntegration.User).FirstOrDefault(f => f.user == steamIDFriend.m_SteamID).lobby) };
			return pFriendGameInfo.m_steamIDLobby != CSteamID.Nil;
		}
	}

	public static class SteamMatchmaking
	{
		static readonly List<(string key, string value, bool equal)> filters = new List<(string, string, bool)>();
		static List<ulong> found = new List<ulong>();

		static LocalLobbies User => SteamIntegration.User;

		/// <summary>
		/// The lobby is made at once in this stub, while Steam makes it on its servers; only the
		/// LobbyCreated_t answer waits for the next RunCallbacks.
		/// </summary>
		public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers) => User == null ? SteamAPICall_t.Invalid
			: SteamAPI.Answer(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = User.Create((int)eLobbyType, cMaxMembers) });

		public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby) => User == null ? SteamAPICall_t.Invalid
			: SteamAPI.Answer(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = (uint)(User.Join(steamIDLobby.m_SteamID) ? EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess : EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist) });

		public static void LeaveLobby(CSteamID steamIDLobby)
		{
			User?.Leave(steamIDLobby.m_SteamID);
		}

		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) => User?.SetData(steamIDLobby.m_SteamID, pchKey, pchValue) ?? false;

		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) => User?.GetData(steamIDLobby.m_SteamID, pchKey) ?? string.Empty;

		public static CSteamID GetLobbyOwner(CSteamID steamIDLobby) => new CSteamID(User?.Owner(steamIDLobby.m_SteamID) ?? 0);

		public static bool SendLobbyChatMsg(CSteamID steamIDLobby, byte[] pvMsgBody, int cubMsgBody) => User?.Send(steamIDLobby.m_SteamID, pvMsgBody.Take(cubMsgBody).ToArray()) ?? false;

		/// <summary>
		/// The lobby id is unused in this stub, and the entry type always comes back as a chat
		/// message, where Steam reports the entry's real type for that lobby.
		/// </summary>
		public static int GetLobbyChatEntry(CSteamID steamIDLobby, int iChatID, out CSteamID pSteamIDUser, byte[] pvData, int cubData, out EChatEntryType peChatEntryType)
		{
			ulong sender = 0;
			int length = User?.CopyMessage(iChatID, pvData, cubData, out sender) ?? 0;
			pSteamIDUser = new CSteamID(sender);
			peChatEntryType = EChatEntryType.k_EChatEntryTypeChatMsg;
			return length;
		}

		public static void AddRequestLobbyListStringFilter(string pchKeyToMatch, string pchValueToMatch, ELobbyComparison eComparisonType)
		{
			filters.Add((pchKeyToMatch, pchValueToMatch, eComparisonType == ELobbyComparison.k_ELobbyComparisonEqual));
		}

		/// <summary>Asks for the public lobbies that pass the filters added since the last request; LobbyMatchList_t answers.</summary>
		public static SteamAPICall_t RequestLobbyList()
		{
			if (User == null)
				return SteamAPICall_t.Invalid;
			found = User.Find((int)ELobbyType.k_ELobbyTypePublic, filters);
			filters.Clear();
			return SteamAPI.Answer(new LobbyMatchList_t { m_nLobbiesMatching = (uint)found.Count });
		}

		public static CSteamID GetLobbyByIndex(int iLobby) => new CSteamID(found.ElementAtOrDefault(iLobby));
	}
}
