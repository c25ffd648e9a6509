namespace RCRU.Engine.Components
{
}
