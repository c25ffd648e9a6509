// Stand-in for the GOG Galaxy SDK: the services the game reaches through GalaxyInstance. Signed in (GalaxyIntegration.InUse), the
// lobby calls act on the lobbies of this machine (LocalLobbies) and the registered listeners hear the answers and what happened in
// GalaxyIntegration.Update; signed out, lookups come back empty and requests go nowhere.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RCRU.Engine;

namespace Galaxy.Api
{
	public static class GalaxyInstance
	{
		private static readonly IMatchmaking matchmaking = new IMatchmaking();
		private static readonly IUser user = new IUser();
		private static readonly IListenerRegistrar listenerRegistrar = new IListenerRegistrar();
		private static readonly IApps apps = new IApps();
		private static readonly Queue<Action> answers = new Queue<Action>();

		public static IMatchmaking Matchmaking() => matchmaking;

		public static IUser User() => user;

		public static IListenerRegistrar ListenerRegistrar() => listenerRegistrar;

		public static IApps Apps() => apps;

		/// <summary>Tells the listeners of a kind, in the next RunListeners.</summary>
		internal static void Answer<T>(Action<T> call)
		{
			answers.Enqueue(() => listenerRegistrar.Call(call));
		}

		/// <summary>Calls the listeners with the answers and what happened in the lobbies since the last call.</summary>
		internal static void RunListeners()
		{
			var me = GalaxyIntegration.User;
			if (me == null)
				return;
			while (answers.Count > 0)
				answers.Dequeue()();
			foreach (var e in me.Poll())
			{
				var lobby = new GalaxyID(e.lobby);
				if (e.change == LocalLobbies.Change.Message)
					listenerRegistrar.Call<ILobbyMessageListener>(l => l.OnLobbyMessageReceived(lobby, new GalaxyID(e.user), (uint)e.message, (uint)me.Message(e.message, out _).Length));
				else
					listenerRegistrar.Call<ILobbyMemberStateListener>(l => l.OnLobbyMemberStateChanged(lobby, new GalaxyID(e.user), (LobbyMemberStateChange)e.change));
			}
		}
	}

	public class IUser
	{
		public GalaxyID GetGalaxyID() => new GalaxyID(GalaxyIntegration.User?.user ?? 0);
	}

	public class IApps
	{
		/// <summary>
		/// Always false in this stub, unlike the GOG Galaxy SDK, which reports whether the DLC is
		/// installed.
		/// </summary>
		public bool IsDlcInstalled(ulong productID) => false;
	}

	public class IListenerRegistrar
	{
		private readonly List<IGalaxyListener> listeners = new List<IGalaxyListener>();

		/// <summary>
		/// The listener type is ignored in this stub, unlike the Galaxy SDK, which registers the
		/// listener for that type; Call picks listeners by the interfaces they implement instead.
		/// </summary>
		public void Register(int listenerType, IGalaxyListener listener)
		{
			listeners.Add(listener);
		}

		public void Unregister(int listenerType, IGalaxyListener listener)
		{
			listeners.Remove(listener);
		}

		internal void Call<T>(Action<T> call)
		{
			foreach (var listener in listeners.OfType<T>().ToList())
				call(listener);
		}
	}

	public class IMatchmaking
	{
		private readonly List<(string key, string value, bool equal)> filters = new List<(string, string, bool)>();
		private List<ulong> found = new List<ulong>();

		private static LocalLobbies Me => GalaxyIntegration.User;

		public void CreateLobby(LobbyType lobbyType, uint maxMembers, bool joinable, LobbyTopologyType lobbyTopologyType)
		{
			if (Me == null)
				return;
			var lobby = new GalaxyID(Me.Create((int)lobbyType, (int)maxMembers));
			GalaxyInstance.Answer<ILobbyCreatedListener>(l => l.OnLobbyCreated(lobby, LobbyCreateResult.LOBBY_CREATE_RESULT_SUCCESS));
			GalaxyInstance.Answer<ILobbyEnteredListener>(l => l.OnLobbyEntered(lobby, LobbyEnterResult.LOBBY_ENTER_RESULT_SUCCESS));
		}

		public void JoinLobby(GalaxyID lobbyID)
		{
			var result = Me?.Join(lobbyID.ToUint64()) == true ? LobbyEnterResult.LOBBY_ENTER_RESULT_SUCCESS : LobbyEnterResult.LOBBY_ENTER_RESULT_LOBBY_DOES_NOT_EXIST;
			GalaxyInstance.Answer<ILobbyEnteredListener>(l => l.OnLobbyEntered(lobbyID, result));
		}

		public void LeaveLobby(GalaxyID lobbyID)
		{
			Me?.Leave(lobbyID.ToUint64());
			GalaxyInstance.Answer<ILobbyLeftListener>(l => l.OnLobbyLeft(lobbyID, false));
		}

		public bool SetLobbyData(GalaxyID lobbyID, string key, string value) => Me?.SetData(lobbyID.ToUint64(), key, value) ?? false;

		public string GetLobbyData(GalaxyID lobbyID, string key) => Me?.GetData(lobbyID.ToUint64(), key) ?? string.Empty;

		public GalaxyID GetLobbyOwner(GalaxyID lobbyID) => new GalaxyID(Me?.Owner(lobbyID.ToUint64()) ?? 0);

		public bool SendLobbyMessage(GalaxyID lobbyID, string data, uint dataSize) => Me?.Send(lobbyID.ToUint64(), Encoding.ASCII.GetBytes(data.Substring(0, (int)dataSize))) ?? false;

		/// <summary>
		/// The lobby id is ignored in this stub, and the message is found by its number alone; the
		/// Galaxy SDK reads it from that lobby.
		/// </summary>
		public uint GetLobbyMessage(GalaxyID lobbyID, uint messageID, ref GalaxyID senderID, ref byte[] msg, uint internalBufferLen)
		{
			ulong sender = 0;
			int length = Me?.CopyMessage((int)messageID, msg, (int)internalBufferLen, out sender) ?? 0;
			senderID = new GalaxyID(sender);
			return (uint)length;
		}

		public void AddRequestLobbyListStringFilter(string keyToMatch, string valueToMatch, LobbyComparisonType comparisonType)
		{
			filters.Add((keyToMatch, valueToMatch, comparisonType == LobbyComparisonType.LOBBY_COMPARISON_TYPE_EQUAL));
		}

		/// <summary>Asks for the public lobbies that pass the filters added since the last request; the lobby list listeners hear the count.</summary>
		public void RequestLobbyList(bool allowFullLobbies)
		{
			if (Me == null)
				return;
			found = Me.Find((int)LobbyType.LOBBY_TYPE_PUBLIC, filters);
			filters.Clear();
			int count = found.Count;
			GalaxyInstance.Answer<ILobbyListListener>(l => l.OnLobbyList((uint)count, false));
		}

		public GalaxyID GetLobbyByIndex(uint index) => new GalaxyID(found.ElementAtOrDefault((int)index));
	}

	public class GalaxyID
	{
		private readonly ulong value;

		public GalaxyID()
		{
		}

		public GalaxyID(ulong value)
		{
			this.value = value;
		}

		public ulong ToUint64() => value;

		public bool IsValid() => value != 0;

		public static bool operator ==(GalaxyID x, GalaxyID y) => x is null ? y is null : !(y is null) && x.value == y.value;

		public static bool operator !=(GalaxyID x, GalaxyID y) => !(x == y);

		public override bool Equals(object obj) => obj is GalaxyID other && this == other;

		public override int GetHashCode() => value.GetHashCode();

		public override string ToString() => value.ToString();
	}
}
