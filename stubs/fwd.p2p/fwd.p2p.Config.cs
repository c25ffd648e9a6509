namespace fwd.p2p.Config
{
}
