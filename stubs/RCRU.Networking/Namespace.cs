// Stand-in: the namespace RCRU.Networking, which the game imports; its types stand in the files beside this one.
namespace RCRU.Networking
{
}
