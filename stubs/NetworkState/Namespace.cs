// Stand-in: the namespace NetworkState, which the game imports; its types stand in the files beside this one.
namespace NetworkState
{
}
