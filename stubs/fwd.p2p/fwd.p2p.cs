namespace fwd.p2p
{
}
