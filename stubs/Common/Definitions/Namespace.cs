// Stand-in: the namespace Common.Definitions, which the game imports; its types stand in the files beside this one.
namespace Common.Definitions
{
}
