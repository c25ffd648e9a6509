namespace fwd.p2p.Diagnostics
{
}
