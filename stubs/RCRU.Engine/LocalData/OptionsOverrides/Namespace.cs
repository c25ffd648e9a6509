// Stand-in: the namespace RCRU.Engine.LocalData.OptionsOverrides, which the game imports; its types stand in the files beside this one.
namespace RCRU.Engine.LocalData.OptionsOverrides
{
}
