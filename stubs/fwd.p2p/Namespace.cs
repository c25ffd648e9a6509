// Stand-in: the namespace fwd.p2p, which the game imports; its types stand in the files beside this one.
namespace fwd.p2p
{
}
