// The game's Steam and Galaxy lobby searches: each asks its platform for the RCRU lobbies (those with a network version) and keeps
// one SteamGalaxyLobbyInfo a lobby, marked wrong when its version or definitions differ from this game's.
using System;
using System.Collections.Generic;
using Common;
using Galaxy.Api;
using RCRU.Engine;
using Steamworks;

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

		public bool Working { get; protected set; }

		public ReadOnlyList<SteamGalaxyLobbyInfo> Results => new ReadOnlyList<SteamGalaxyLobbyInfo>(results);

		/// <summary>
		/// Earlier results are dropped and Working is raised before Request, so a subclass that
		/// finishes synchronously can lower it again.
		/// </summary>
		public void Start()
		{
			results.Clear();
			Working = true;
			Request();
		}

		protected abstract void Request();

		protected void Add(ulong id, bool steam, Func<string, string> lobbyData)
		{
			// The "data" value is base64. A missing or empty value gives DiscoveryData with null,
			// and text that is not base64 throws FormatException.
			string data = lobbyData("data");
			results.Add(new SteamGalaxyLobbyInfo
			{
				id = id,
				steam = steam,
				name = lobbyData("name"),
				wrongVersion = lobbyData("netver") != versionString || lobbyData("defhash") != definitionHashString,
				discoveryData = new DiscoveryData(string.IsNullOrEmpty(data) ? null : Convert.FromBase64String(data)),
			});
		}

		public virtual void Dispose()
		{
			results.Clear();
			Working = false;
		}
	}

	internal class SteamPublicLobbyListRequest : LobbyListRequest
	{
		private CallResult<LobbyMatchList_t> lobbyList;

		public SteamPublicLobbyListRequest(string versionString, string definitionHashString) : base(versionString, definitionHashString)
		{
		}

		protected override void Request()
		{
			// The CallResult is created once and reused by later Start calls.
			lobbyList = lobbyList ?? CallResult<LobbyMatchList_t>.Create(OnLobbyList);
			// Steam applies filters only to the next RequestLobbyList call, so this filter is
			// added on every request. It keeps only lobbies with a non-empty network version.
			SteamMatchmaking.AddRequestLobbyListStringFilter("netver", "", ELobbyComparison.k_ELobbyComparisonNotEqual);
			lobbyList.Set(SteamMatchmaking.RequestLobbyList());
			// Working stays true only while Steam has the call pending.
			Working = lobbyList.IsActive();
		}

		private void OnLobbyList(LobbyMatchList_t list, bool ioFailure)
		{
			// On an IO failure no lobbies are added, but Working is still cleared so the search
			// ends.
			for (int i = 0; i < list.m_nLobbiesMatching && !ioFailure; i++)
			{
				CSteamID lobby = SteamMatchmaking.GetLobbyByIndex(i);
				Add(lobby.m_SteamID, true, key => SteamMatchmaking.GetLobbyData(lobby, key));
			}
			Working = false;
		}

		public override void Dispose()
		{
			lobbyList?.Cancel();
			base.Dispose();
		}
	}

	internal class SteamFriendLobbyListRequest : LobbyListRequest
	{
		public SteamFriendLobbyListRequest(string versionString, string definitionHashString) : base(versionString, definitionHashString)
		{
		}

		/// <summary>
		/// Completes synchronously from the immediate-friends list. The seen set stops a lobby
		/// shared by several friends from being listed twice, and lobbies without a network version
		/// are left out.
		/// </summary>
		protected override void Request()
		{
			var seen = new HashSet<CSteamID>();
			for (int i = 0; i < SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate); i++)
			{
				FriendGameInfo_t game;
				if (SteamFriends.GetFriendGamePlayed(SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate), out game) && seen.Add(game.m_steamIDLobby)
					&& SteamMatchmaking.GetLobbyData(game.m_steamIDLobby, "netver") != "")
				{
					// game is declared inside the loop, so each lambda captures its own lobby id.
					Add(game.m_steamIDLobby.m_SteamID, true, key => SteamMatchmaking.GetLobbyData(game.m_steamIDLobby, key));
				}
			}
			Working = false;
		}
	}

	internal class GalaxyPublicLobbyListRequest : LobbyListRequest
	{
		private LobbyListListener listener;

		public GalaxyPublicLobbyListRequest(string versionString, string definitionHashString) : base(versionString, definitionHashString)
		{
		}

		protected override void Request()
		{
			// The listener is registered once and stays registered until Dispose.
			if (listener == null)
			{
				listener = new LobbyListListener(OnLobbyList);
				GalaxyInstance.ListenerRegistrar().Register(9 /* LOBBY_LIST */, listener);
			}
			GalaxyInstance.Matchmaking().AddRequestLobbyListStringFilter("netver", "", LobbyComparisonType.LOBBY_COMPARISON_TYPE_NOT_EQUAL);
			// Working stays true from Start until the callback arrives.
			GalaxyInstance.Matchmaking().RequestLobbyList(true);
		}

		private void OnLobbyList(uint lobbyCount, bool ioFailure)
		{
			// Callbacks that arrive while no search is running, such as after Dispose, are
			// ignored.
			if (!Working) return;
			for (uint i = 0; i < lobbyCount && !ioFailure; i++)
			{
				GalaxyID lobby = GalaxyInstance.Matchmaking().GetLobbyByIndex(i);
				Add(lobby.ToUint64(), false, key => GalaxyInstance.Matchmaking().GetLobbyData(lobby, key));
			}
			Working = false;
		}

		public override void Dispose()
		{
			if (listener != null)
			{
				GalaxyInstance.ListenerRegistrar().Unregister(9 /* LOBBY_LIST */, listener);
				listener = null;
			}
			base.Dispose();
		}

		private class LobbyListListener : ILobbyListListener
		{
			private readonly Action<uint, bool> callback;

			public LobbyListListener(Action<uint, bool> callback)
			{
				this.callback = callback;
			}

			public override void OnLobbyList(uint lobbyCount, bool ioFailure)
			{
				callback(lobbyCount, ioFailure);
			}
		}
	}
}
