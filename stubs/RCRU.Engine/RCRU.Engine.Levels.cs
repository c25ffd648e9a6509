namespace RCRU.Engine.Levels
{
}
