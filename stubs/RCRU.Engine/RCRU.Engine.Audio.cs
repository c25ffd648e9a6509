namespace RCRU.Engine.Audio
{
}
