namespace RCRU.Engine.Particles
{
}
