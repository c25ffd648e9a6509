namespace RCRU.Engine.Story.Triggers
{
}
