namespace RCRU.Engine.Ports
{
}
