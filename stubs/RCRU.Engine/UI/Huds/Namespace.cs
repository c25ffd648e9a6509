// Stand-in: the namespace RCRU.Engine.UI.Huds, which the game imports; its types stand in the files beside this one.
namespace RCRU.Engine.UI.Huds
{
}
