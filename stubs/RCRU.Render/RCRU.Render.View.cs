namespace RCRU.Render.View
{
}
