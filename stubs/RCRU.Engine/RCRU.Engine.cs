namespace RCRU.Engine
{
}
