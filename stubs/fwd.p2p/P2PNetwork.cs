// Stand-in for the maker's fwd.p2p library: a small game session over UDP (LAN discovery, joining a host, frames, lost peers).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using fwd.p2p.Config;
using fwd.p2p.Diagnostics;
using fwd.rollback;
using RCRU.Engine;

namespace fwd.p2p
{
	// One socket on the first free known port (or --port); LAN discovery asks loopback and the broadcast address on the known
	// ports and the game's standard ones (so an instance on a --port of its own still finds the games there), which an address
	// without a port means too; a host accepts joining players (name and join data) and hands them to its RollbackDriver, which
	// exchanges the frames; a peer silent for Timeout seconds is lost. Unacknowledged data goes again with every packet, so lost
	// datagrams do no harm.
	public class P2PNetwork
	{
		internal const byte DiscoverRequest = 1, DiscoverResponse = 2, Connect = 3, Accept = 4, Reject = 5, ClientInputs = 6, HostFrames = 7, Leave = 8, SnapshotChunk = 9, Punch = 10;
		const double Timeout = 5, ConnectTimeout = 20;
		static readonly int[] StandardPorts = { 7278, 7279 };

		class Peer
		{
			public IPEndPoint endPoint;
			public int player;
			public uint nonce;
			public ulong sideChannelId;
			public byte[] accept;
			public double lastHeard;
		}

		readonly NetworkAppConfig config;
		readonly DuplexNetworkLogHandler logHandler;
		readonly BadNetworkSimulation badNetwork;
		readonly Socket socket;
		readonly uint magic, instance;
		readonly Random random = new Random();
		readonly Stopwatch clock = Stopwatch.StartNew();
		readonly MemoryStream packet = new MemoryStream();
		readonly BinaryWriter packetWriter;
		readonly byte[] receiveBuffer = new byte[65536];
		readonly List<Peer> peers = new List<Peer>();
		readonly Dictionary<ulong, int> sideChannelTokens = new Dictionary<ulong, int>();
		readonly List<IPEndPoint> connectTargets = new List<IPEndPoint>();
		RollbackDriver driver;
		Peer host;
		string joinName;
		byte[] joinData;
		ulong joinUser;
		int joinToken;
		uint nonce;
		double connectStarted, nextConnectSend, nextDiscoverySend;
		bool closed;

		public event Action<IPEndPoint> OnExternalEndpointDiscovered;
		public Discovery Discovery { get; private set; }
		public GameInfo GameInfo { get; private set; }
		public PeerInfo LocalPeerInfo { get; private set; }
		public string LocalisedDisconnectReason { get; private set; }
		public bool IsServer { get; private set; }
		public bool IsActive { get { return driver != null; } }
		public bool IsApplicationConnected { get { return driver != null && LocalPeerInfo != null; } }
		double Now { get { return clock.Elapsed.TotalSeconds; } }
		int LocalPort { get { return ((IPEndPoint)socket.LocalEndPoint).Port; } }

		public P2PNetwork(NetworkAppConfig config, DuplexNetworkLogHandler logHandler, BadNetworkSimulation badNetwork)
		{
			this.config = config;
			this.logHandler = logHandler;
			this.badNetwork = badNetwork;
			magic = config.applicationName.Aggregate(2166136261u, (h, c) => (h ^ c) * 16777619u);
			packetWriter = new BinaryWriter(packet);
			instance = (uint)random.Next();
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { EnableBroadcast = true, Blocking = false };
			foreach (int port in config.knownPorts.Append(0))
			{
				try
				{
					socket.Bind(new IPEndPoint(IPAddress.Any, port));
					break;
				}
				catch (SocketException)
				{
					Log("Port " + port + " is in use");
				}
			}
			Log("Listening on UDP port " + LocalPort);
		}

		public void Log(string message)
		{
			logHandler?.HandleLine(message);
		}

		public bool PortIsKnown(int port)
		{
			return Array.IndexOf(config.knownPorts, port) >= 0;
		}

		public IPEndPoint ParseAndResolveEndpoint(string text)
		{
			text = text.Trim();
			if (IPEndPoint.TryParse(text, out var endpoint) && endpoint.AddressFamily == AddressFamily.InterNetwork)
			{
				if (endpoint.Port == 0)
					endpoint.Port = StandardPorts[0];
				return endpoint;
			}
			int colon = text.LastIndexOf(':');
			int port = colon >= 0 ? int.Parse(text.Substring(colon + 1)) : StandardPorts[0];
			var address = Dns.GetHostAddresses(colon >= 0 ? text.Substring(0, colon) : text).First(a => a.AddressFamily == AddressFamily.InterNetwork);
			return new IPEndPoint(address, port);
		}

		#region Session

		public void StartGame(RollbackDriver driver, string playerName, byte[] playerData, string gameName, bool supportsExternalAuthentication, bool negotiateEndpoints, ulong sideChannelAddress)
		{
			EndSession();
			this.driver = driver;
			IsServer = true;
			LocalisedDisconnectReason = null;
			GameInfo = new GameInfo { Name = gameName, SideChannelAuth = negotiateEndpoints };
			LocalPeerInfo = new PeerInfo { PlayerName = playerName, InputAssignment = (InputAssignment)1, SideChannelId = sideChannelAddress };
			driver.StartHost(playerName, playerData);
			Log("Hosting \"" + gameName + "\" on port " + LocalPort);
		}

		public void ConnectToGame(RollbackDriver driver, string playerName, byte[] playerData, IPEndPoint externalEP, ulong joinUser, int joinToken)
		{
			EndSession();
			this.driver = driver;
			LocalisedDisconnectReason = null;
			joinName = playerName ?? "";
			joinData = playerData;
			this.joinUser = joinUser;
			this.joinToken = joinToken;
			nonce = (uint)random.Next(1, int.MaxValue);
			if (externalEP != null)
				connectTargets.Add(externalEP);
			connectStarted = Now;
			nextConnectSend = 0;
			Log("Connecting to " + externalEP);
		}

		public void Disconnect(string reason)
		{
			if (driver != null)
			{
				BeginPacket(Leave);
				foreach (var to in peers.Select(p => p.endPoint).Concat(host != null ? new[] { host.endPoint } : connectTargets).ToList())
					for (int i = 0; i < 3; i++)
						Send(to);
				Log("Left the game" + (reason == null ? "" : ": " + reason));
			}
			EndSession();
			LocalisedDisconnectReason = reason;
		}

		public Task Shutdown()
		{
			Disconnect(null);
			closed = true;
			socket.Close();
			return Task.CompletedTask;
		}

		void EndSession()
		{
			driver = null;
			host = null;
			peers.Clear();
			connectTargets.Clear();
			IsServer = false;
			LocalPeerInfo = null;
			GameInfo = null;
		}

		void Lost(string reason)
		{
			Log("Connection lost: " + reason);
			EndSession();
			LocalisedDisconnectReason = reason;
		}

		void RemovePeer(Peer peer)
		{
			Log("Player " + (peer.player + 1) + " at " + peer.endPoint + " left");
			peers.Remove(peer);
			driver?.ScheduleLeave(peer.player);
		}

		#endregion

		#region Discovery

		public void StartDiscovery()
		{
			if (Discovery == null)
				Discovery = new Discovery();
			nextDiscoverySend = 0;
		}

		public void StopDiscovery()
		{
			Discovery = null;
		}

		void ReceiveDiscovery(BinaryReader br, IPEndPoint from)
		{
			ushort version = br.ReadUInt16();
			var gameInfoData = RollbackDriver.ReadBytes(br);
			uint id = br.ReadUInt32();
			var game = Discovery.Items.FirstOrDefault(g => g.instance == id); // one game heard on loopback and on the LAN
			if (game == null)
				Discovery.Items.Add(game = new DiscoveredGame { EndPoint = from, instance = id });
			game.GameInfo = new GameInfo { Name = br.ReadString() };
			game.applicationData = RollbackDriver.ReadBytes(br);
			game.IsFull = br.ReadByte() >= 4;
			game.VersionMismatch = version != config.version ? version - config.version : gameInfoData.AsSpan().SequenceEqual(config.gameInfoData) ? (int?)null : 0;
			game.lastHeard = Now;
		}

		#endregion

		#region Side channel (Steam and Galaxy lobbies)

		public int SideChannelAdd(ulong user)
		{
			int token = random.Next(1, int.MaxValue);
			sideChannelTokens[user] = token;
			return token;
		}

		public void SideChannelRemove(ulong user)
		{
			sideChannelTokens.Remove(user);
			foreach (var peer in peers.Where(p => p.sideChannelId == user).ToList())
				RemovePeer(peer);
		}

		public void SideChannelTryVerifyAndConnect(IPEndPoint endpoint)
		{
			if (driver != null && !IsServer && host == null && !connectTargets.Contains(endpoint))
				connectTargets.Add(endpoint);
		}

		public void GenericPunch(IPEndPoint endpoint)
		{
			BeginPacket(Punch);
			Send(endpoint);
		}

		public void RequestExternalEndpoint()
		{
			// only this machine and its LAN are reachable, with no NAT between: the outside sees this socket as it is
			OnExternalEndpointDiscovered?.Invoke(new IPEndPoint(IPAddress.Loopback, LocalPort));
		}

		public IPEndPoint GetInternalEndpoint()
		{
			var address = NetworkInterface.GetAllNetworkInterfaces()
				.Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
				.SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
				.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
			return new IPEndPoint(address ?? IPAddress.Loopback, LocalPort);
		}

		#endregion

		#region Packets

		internal BinaryWriter BeginPacket(byte type)
		{
			packet.SetLength(0);
			packetWriter.Write(magic);
			packetWriter.Write(type);
			return packetWriter;
		}

		void Send(IPEndPoint to)
		{
			packetWriter.Flush();
			SendBytes(packet.GetBuffer(), (int)packet.Length, to);
		}

		void SendBytes(byte[] bytes, int length, IPEndPoint to)
		{
			if (to == null || closed || badNetwork != null && random.NextDouble() < badNetwork.packetLoss)
				return;
			try
			{
				socket.SendTo(bytes, 0, length, SocketFlags.None, to);
			}
			catch (SocketException)
			{
				// no route (a broadcast with no network, for one): nothing to do
			}
		}

		internal void SendToHost()
		{
			Send(host?.endPoint);
		}

		internal void SendFrames(RollbackDriver from)
		{
			if (from != driver)
				return;
			if (IsServer)
			{
				foreach (var peer in peers)
				{
					driver.WriteHostFrames(BeginPacket(HostFrames), peer.player);
					Send(peer.endPoint);
				}
			}
			else if (host != null)
			{
				driver.WriteClientInputs(BeginPacket(ClientInputs));
				Send(host.endPoint);
			}
		}

		public void Update()
		{
			EndPoint from = new IPEndPoint(IPAddress.Any, 0);
			while (!closed && socket.Available > 0)
			{
				int length;
				try
				{
					length = socket.ReceiveFrom(receiveBuffer, ref from);
				}
				catch (SocketException)
				{
					break;
				}
				try
				{
					Receive(new BinaryReader(new MemoryStream(receiveBuffer, 0, length)), (IPEndPoint)from);
				}
				catch (EndOfStreamException)
				{
					Log("Bad packet from " + from);
				}
			}

			double now = Now;
			if (Discovery != null)
			{
				Discovery.Items.RemoveAll(g => now - g.lastHeard > 4);
				if (now >= nextDiscoverySend)
				{
					nextDiscoverySend = now + 1;
					BeginPacket(DiscoverRequest);
					foreach (int port in config.knownPorts.Union(StandardPorts))
					{
						if (port != LocalPort)
							Send(new IPEndPoint(IPAddress.Loopback, port));
						Send(new IPEndPoint(IPAddress.Broadcast, port));
					}
				}
			}

			if (driver == null)
				return;
			if (IsServer)
			{
				foreach (var peer in peers.Where(p => now - p.lastHeard > Timeout).ToList())
					RemovePeer(peer);
			}
			else if (host != null)
			{
				if (now - host.lastHeard > Timeout)
					Lost(Symbols.NetworkPanic_LostConnectionToGame);
			}
			else if (now - connectStarted > ConnectTimeout)
				Lost(Symbols.NetworkPanic_TimedOutConnectingToGame);
			else if (now >= nextConnectSend)
			{
				nextConnectSend = now + 0.25;
				var bw = BeginPacket(Connect);
				bw.Write(config.version);
				RollbackDriver.WriteBytes(bw, config.gameInfoData);
				bw.Write(joinName);
				RollbackDriver.WriteBytes(bw, joinData);
				bw.Write(joinUser);
				bw.Write(joinToken);
				bw.Write(nonce);
				foreach (var target in connectTargets)
					Send(target);
			}
		}

		void Receive(BinaryReader br, IPEndPoint from)
		{
			if (br.BaseStream.Length < 5 || br.ReadUInt32() != magic)
				return;
			byte type = br.ReadByte();
			var peer = peers.FirstOrDefault(p => p.endPoint.Equals(from));
			if (peer != null)
				peer.lastHeard = Now;
			bool fromHost = host != null && host.endPoint.Equals(from);
			if (fromHost)
				host.lastHeard = Now;
			switch (type)
			{
				case DiscoverRequest:
					if (IsServer && driver != null)
					{
						var bw = BeginPacket(DiscoverResponse);
						bw.Write(config.version);
						RollbackDriver.WriteBytes(bw, config.gameInfoData);
						bw.Write(instance);
						bw.Write(GameInfo.Name ?? "");
						RollbackDriver.WriteBytes(bw, driver.ApplicationData());
						bw.Write((byte)driver.PlayerCount);
						Send(from);
					}
					break;
				case DiscoverResponse:
					if (Discovery != null)
						ReceiveDiscovery(br, from);
					break;
				case Connect:
					if (IsServer && driver != null)
						ReceiveConnect(br, from, peer);
					break;
				case Accept:
					if (driver != null && !IsServer && host == null && br.ReadUInt32() == nonce)
					{
						int player = br.ReadByte();
						GameInfo = new GameInfo { Name = br.ReadString(), SideChannelAuth = br.ReadBoolean() };
						host = new Peer { endPoint = from, lastHeard = Now };
						driver.ReceiveWelcome(br, player);
						LocalPeerInfo = new PeerInfo { PlayerName = joinName, InputAssignment = (InputAssignment)(1 << player), SideChannelId = joinUser };
						Log("Joined \"" + GameInfo.Name + "\" at " + from + " as player " + (player + 1));
					}
					break;
				case Reject:
					if (driver != null && !IsServer && host == null && br.ReadUInt32() == nonce)
						Lost(br.ReadString());
					break;
				case ClientInputs:
					if (peer != null)
						driver.ReceiveClientInputs(br, peer.player);
					break;
				case HostFrames:
					if (fromHost)
						driver.ReceiveHostFrames(br);
					break;
				case SnapshotChunk:
					if (peer != null)
						driver.ReceiveSnapshotChunk(br, peer.player);
					break;
				case Leave:
					if (peer != null)
						RemovePeer(peer);
					else if (fromHost)
						Lost(Symbols.NetworkPanic_LostConnectionToGame);
					break;
			}
		}

		void ReceiveConnect(BinaryReader br, IPEndPoint from, Peer peer)
		{
			ushort version = br.ReadUInt16();
			var gameInfoData = RollbackDriver.ReadBytes(br);
			string name = br.ReadString();
			var data = RollbackDriver.ReadBytes(br);
			ulong user = br.ReadUInt64();
			int token = br.ReadInt32();
			uint clientNonce = br.ReadUInt32();
			if (peer == null && peers.Any(p => p.nonce == clientNonce))
				return; // the same joiner through another of our addresses (a lobby hands over several)
			if (peer != null && peer.nonce == clientNonce)
			{
				SendBytes(peer.accept, peer.accept.Length, from); // our accept was lost
				return;
			}
			if (peer != null)
				RemovePeer(peer);

			string refusal = version != config.version ? Symbols.NetworkPanic_WrongNetworkVersion
				: !gameInfoData.AsSpan().SequenceEqual(config.gameInfoData) ? Symbols.NetworkPanic_WrongDefinitionHash
				: GameInfo.SideChannelAuth && (!sideChannelTokens.TryGetValue(user, out int expected) || expected != token) ? Symbols.NetworkPanic_FailedToJoinLobby
				: driver.FreePlayerIndex < 0 ? Symbols.GameIsFull
				: null;
			if (refusal != null)
			{
				Log("Refused " + name + " at " + from + ": " + refusal);
				var bw = BeginPacket(Reject);
				bw.Write(clientNonce);
				bw.Write(refusal);
				Send(from);
				return;
			}

			int player = driver.FreePlayerIndex;
			driver.ScheduleJoin(player, name, data);
			var writer = BeginPacket(Accept);
			writer.Write(clientNonce);
			writer.Write((byte)player);
			writer.Write(GameInfo.Name ?? "");
			writer.Write(GameInfo.SideChannelAuth);
			driver.WriteWelcome(writer, player);
			writer.Flush();
			peers.Add(new Peer { endPoint = from, player = player, nonce = clientNonce, sideChannelId = user, lastHeard = Now, accept = packet.ToArray() });
			Send(from);
			Log(name + " at " + from + " joined as player " + (player + 1));
		}

		#endregion
	}
}
