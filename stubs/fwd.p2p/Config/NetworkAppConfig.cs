// Stand-in for the maker's fwd.p2p library: what identifies the application on the network.
namespace fwd.p2p.Config
{
	public class NetworkAppConfig
	{
		public readonly string applicationName;
		public readonly int[] knownPorts;
		public readonly ushort version;
		public readonly byte[] gameInfoData;

		public NetworkAppConfig(string applicationName, int[] knownPorts, ushort version, byte[] gameInfoData)
		{
			this.applicationName = applicationName;
			this.knownPorts = knownPorts;
			this.version = version;
			this.gameInfoData = gameInfoData ?? new byte[0];
		}
	}
}
