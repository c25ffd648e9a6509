namespace RCRU.Engine.Level
{
}
