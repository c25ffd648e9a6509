namespace RCRU.Engine.Clips
{
}
