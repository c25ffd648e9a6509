// Stand-in: the namespace RCRU.Engine.Skins.References.FixedLooks, which the game imports; its types stand in the files beside this one.
namespace RCRU.Engine.Skins.References.FixedLooks
{
}
