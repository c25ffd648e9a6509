namespace RCRU.Engine.Controls
{
}
