namespace RCRU.Engine.Skins.Skins
{
}
