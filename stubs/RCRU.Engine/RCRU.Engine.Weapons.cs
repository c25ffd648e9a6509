namespace RCRU.Engine.Weapons
{
}
