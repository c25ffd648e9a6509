// Stand-in: the namespace PNCL, which the game imports; its types stand in the files beside this one.
namespace PNCL
{
}
