// Stand-in: the namespace RCRU.Engine.GameModes, which the game imports; its types stand in the files beside this one.
namespace RCRU.Engine.GameModes
{
}
