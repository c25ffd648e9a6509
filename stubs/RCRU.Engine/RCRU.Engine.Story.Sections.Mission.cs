namespace RCRU.Engine.Story.Sections.Mission
{
}
