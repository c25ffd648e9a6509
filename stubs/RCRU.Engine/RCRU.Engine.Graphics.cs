namespace RCRU.Engine.Graphics
{
}
