namespace RCRU.Engine.StateProvider
{
}
