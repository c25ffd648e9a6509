// Stand-in: the namespace RCRU.NetworkedRollback, which the game imports; its types stand in the files beside this one.
namespace RCRU.NetworkedRollback
{
}
