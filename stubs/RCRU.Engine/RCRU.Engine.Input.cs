namespace RCRU.Engine.Input
{
}
