namespace RCRU.Engine.Actors.Ambulator
{
}
