namespace fwd.p2p
{
	public class P2PNetwork
	{
	}
}
