// Stand-in: the namespace RCRU.Render.Effects, which the game imports; its types stand in the files beside this one.
namespace RCRU.Render.Effects
{
}
