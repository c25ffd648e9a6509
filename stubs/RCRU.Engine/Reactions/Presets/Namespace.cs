// Stand-in: the namespace RCRU.Engine.Reactions.Presets, which the game imports; its types stand in the files beside this one.
namespace RCRU.Engine.Reactions.Presets
{
}
