namespace RCRU.Engine.Actors.Bosses
{
}
