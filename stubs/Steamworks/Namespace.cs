// Stand-in: the namespace Steamworks, which the game imports; its types stand in the files beside this one.
namespace Steamworks
{
}
