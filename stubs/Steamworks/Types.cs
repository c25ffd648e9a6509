// Stand-in for Steamworks.NET: the ids, call handles, callback holders, callback structs and enums the game's lobby code uses.
namespace Steamworks
{
	public struct CSteamID : System.IEquatable<CSteamID>
	{
		public static readonly CSteamID Nil = new CSteamID();

		public ulong m_SteamID;

		public CSteamID(ulong ulSteamID)
		{
			m_SteamID = ulSteamID;
		}

		public static explicit operator CSteamID(ulong value) => new CSteamID(value);

		public static bool operator ==(CSteamID x, CSteamID y) => x.m_SteamID == y.m_SteamID;

		public static bool operator !=(CSteamID x, CSteamID y) => !(x == y);

		public bool Equals(CSteamID other) => this == other;

		public override bool Equals(object obj) => obj is CSteamID other && this == other;

		public override int GetHashCode() => m_SteamID.GetHashCode();

		public override string ToString() => m_SteamID.ToString();
	}

	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint value)
		{
			m_AppId = value;
		}
	}

	public struct SteamAPICall_t
	{
		public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);

		public ulong m_SteamAPICall;

		public SteamAPICall_t(ulong value)
		{
			m_SteamAPICall = value;
		}
	}

	// Holds the handler of a Steam callback, which SteamAPI.RunCallbacks calls.
	public class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		/// <summary>
		/// Handlers are never removed in this stub, unlike Steamworks.NET, whose Callback has
		/// Unregister and Dispose.
		/// </summary>
		private static readonly System.Collections.Generic.List<Callback<T>> registered = new System.Collections.Generic.List<Callback<T>>();
		private readonly DispatchDelegate func;

		private Callback(DispatchDelegate func)
		{
			this.func = func;
		}

		public static Callback<T> Create(DispatchDelegate func)
		{
			var callback = new Callback<T>(func);
			registered.Add(callback);
			return callback;
		}

		internal static void Dispatch(T param)
		{
			foreach (var callback in registered.ToArray())
				callback.func(param);
		}
	}

	// Waits for the answer to one Steam call, which SteamAPI.RunCallbacks hands over; without Steam no call is ever valid.
	public class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private readonly APIDispatchDelegate func;
		private SteamAPICall_t call = SteamAPICall_t.Invalid;

		private CallResult(APIDispatchDelegate func)
		{
			this.func = func;
		}

		public static CallResult<T> Create(APIDispatchDelegate func) => new CallResult<T>(func);

		public void Set(SteamAPICall_t hAPICall)
		{
			Cancel();
			call = hAPICall;
			if (IsActive())
			{
				SteamAPI.waiting[call.m_SteamAPICall] = answer =>
				{
					call = SteamAPICall_t.Invalid;
					// bIOFailure is always false in this stub; Steam sets it when the call fails
					// in transport.
					func((T)answer, false);
				};
			}
		}

		public bool IsActive() => call.m_SteamAPICall != SteamAPICall_t.Invalid.m_SteamAPICall;

		public void Cancel()
		{
			SteamAPI.waiting.Remove(call.m_SteamAPICall);
			call = SteamAPICall_t.Invalid;
		}
	}

	public struct LobbyCreated_t
	{
		public EResult m_eResult;
		public ulong m_ulSteamIDLobby;
	}

	public struct LobbyEnter_t
	{
		public ulong m_ulSteamIDLobby;
		public uint m_EChatRoomEnterResponse;
	}

	public struct LobbyChatUpdate_t
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDUserChanged;
		public ulong m_ulSteamIDMakingChange;
		public uint m_rgfChatMemberStateChange;
	}

	public struct LobbyChatMsg_t
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDUser;
		public byte m_eChatEntryType;
		public uint m_iChatID;
	}

	public struct LobbyKicked_t
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDAdmin;
		public byte m_bKickedDueToDisconnect;
	}

	public struct LobbyMatchList_t
	{
		public uint m_nLobbiesMatching;
	}

	public struct FriendGameInfo_t
	{
		public CSteamID m_steamIDLobby;
	}

	public enum EResult
	{
		k_EResultOK = 1,
	}

	public enum ELobbyType
	{
		k_ELobbyTypePrivate = 0,
		k_ELobbyTypeFriendsOnly = 1,
		k_ELobbyTypePublic = 2,
	}

	[System.Flags]
	public enum EChatMemberStateChange
	{
		k_EChatMemberStateChangeEntered = 0x0001,
		k_EChatMemberStateChangeLeft = 0x0002,
	}

	public enum EChatRoomEnterResponse
	{
		k_EChatRoomEnterResponseSuccess = 1,
		k_EChatRoomEnterResponseDoesntExist = 2,
	}

	public enum EChatEntryType
	{
		k_EChatEntryTypeChatMsg = 1,
	}

	public enum ELobbyComparison
	{
		k_ELobbyComparisonNotEqual = -1,
		k_ELobbyComparisonEqual = 0,
	}

	[System.Flags]
	public enum EFriendFlags
	{
		k_EFriendFlagImmediate = 0x04,
	}
}
