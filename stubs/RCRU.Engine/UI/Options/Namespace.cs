// Stand-in: the namespace RCRU.Engine.UI.Options, which the game imports; its types stand in the files beside this one.
namespace RCRU.Engine.UI.Options
{
}
