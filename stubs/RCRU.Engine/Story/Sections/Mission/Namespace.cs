// Stand-in: the namespace RCRU.Engine.Story.Sections.Mission, which the game imports; its types stand in the files beside this one.
namespace RCRU.Engine.Story.Sections.Mission
{
}
