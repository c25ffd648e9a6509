// Stand-in for the GOG Galaxy SDK: the services the game reaches through GalaxyInstance. Galaxy is never signed in here: lookups come back empty and requests go nowhere.
using System.Collections.Generic;

namespace Galaxy.Api
{
	public static class GalaxyInstance
	{
		private static readonly IMatchmaking matchmaking = new IMatchmaking();
		private static readonly IUser user = new IUser();
		private static readonly IListenerRegistrar listenerRegistrar = new IListenerRegistrar();
		private static readonly IApps apps = new IApps();

		public static IMatchmaking Matchmaking() => matchmaking;

		public static IUser User() => user;

		public static IListenerRegistrar ListenerRegistrar() => listenerRegistrar;

		public static IApps Apps() => apps;
	}

	public class IUser
	{
		public GalaxyID GetGalaxyID() => new GalaxyID();
	}

	public class IApps
	{
		public bool IsDlcInstalled(ulong productID) => false;
	}

	public class IListenerRegistrar
	{
		private readonly List<IGalaxyListener> listeners = new List<IGalaxyListener>();

		public void Register(int listenerType, IGalaxyListener listener)
		{
			listeners.Add(listener);
		}
	}

	public class IMatchmaking
	{
		public void CreateLobby(LobbyType lobbyType, uint maxMembers, bool joinable, LobbyTopologyType lobbyTopologyType)
		{
		}

		public void JoinLobby(GalaxyID lobbyID)
		{
		}

		public void LeaveLobby(GalaxyID lobbyID)
		{
		}

		public bool SetLobbyData(GalaxyID lobbyID, string key, string value) => false;

		public string GetLobbyData(GalaxyID lobbyID, string key) => string.Empty;

		public GalaxyID GetLobbyOwner(GalaxyID lobbyID) => new GalaxyID();

		public bool SendLobbyMessage(GalaxyID lobbyID, string data, uint dataSize) => false;

		public uint GetLobbyMessage(GalaxyID lobbyID, uint messageID, ref GalaxyID senderID, ref byte[] msg, uint internalBufferLen) => 0;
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
