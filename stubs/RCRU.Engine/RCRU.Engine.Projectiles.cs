namespace RCRU.Engine.Projectiles
{
}
