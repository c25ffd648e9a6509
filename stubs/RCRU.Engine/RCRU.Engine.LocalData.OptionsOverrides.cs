namespace RCRU.Engine.LocalData.OptionsOverrides
{
}
