namespace RCRU.Engine.Skins
{
}
