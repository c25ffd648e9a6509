namespace RCRU.Engine.Animations
{
}
