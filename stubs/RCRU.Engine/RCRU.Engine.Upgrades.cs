namespace RCRU.Engine.Upgrades
{
}
