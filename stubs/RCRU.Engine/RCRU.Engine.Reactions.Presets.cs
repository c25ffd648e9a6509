namespace RCRU.Engine.Reactions.Presets
{
}
