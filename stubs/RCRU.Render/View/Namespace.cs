// Stand-in: the namespace RCRU.Render.View, which the game imports; its types stand in the files beside this one.
namespace RCRU.Render.View
{
}
