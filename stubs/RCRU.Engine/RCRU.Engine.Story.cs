namespace RCRU.Engine.Story
{
}
