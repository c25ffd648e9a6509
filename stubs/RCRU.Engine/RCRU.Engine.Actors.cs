namespace RCRU.Engine.Actors
{
}
