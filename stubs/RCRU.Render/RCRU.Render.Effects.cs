namespace RCRU.Render.Effects
{
}
