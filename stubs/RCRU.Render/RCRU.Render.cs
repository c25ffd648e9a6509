namespace RCRU.Render
{
}
