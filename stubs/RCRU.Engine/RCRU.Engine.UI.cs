namespace RCRU.Engine.UI
{
}
