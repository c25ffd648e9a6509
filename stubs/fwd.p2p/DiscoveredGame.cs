namespace fwd.p2p
{
	public class DiscoveredGame
	{
	}
}
