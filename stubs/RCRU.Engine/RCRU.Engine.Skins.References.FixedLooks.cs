namespace RCRU.Engine.Skins.References.FixedLooks
{
}
