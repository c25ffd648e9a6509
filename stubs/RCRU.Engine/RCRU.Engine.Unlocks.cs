namespace RCRU.Engine.Unlocks
{
}
