// Stand-in for the maker's fwd.p2p library: what LAN discovery found, what a game announces, who a peer is.
using System.Collections.Generic;
using System.Net;
using RCRU.Engine;

namespace fwd.p2p
{
	public class DiscoveredGame
	{
		public byte[] applicationData;
		public GameInfo GameInfo { get; internal set; }
		public IPEndPoint EndPoint { get; internal set; }
		public string HostString { get { return EndPoint.ToString(); } }
		public int? VersionMismatch { get; internal set; }
		public bool IsFull { get; internal set; }
		public bool CanJoin { get { return VersionMismatch == null && !IsFull; } }
		internal double lastHeard;
		internal uint instance;
	}

	public class Discovery
	{
		public readonly List<DiscoveredGame> Items = new List<DiscoveredGame>();
	}

	public class GameInfo
	{
		public string Name { get; internal set; }
		public bool SideChannelAuth { get; internal set; }
	}

	public class PeerInfo
	{
		public string PlayerName { get; internal set; }
		public InputAssignment InputAssignment { get; internal set; }
		public ulong SideChannelId { get; internal set; }
	}
}
