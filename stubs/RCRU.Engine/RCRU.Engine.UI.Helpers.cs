namespace RCRU.Engine.UI.Helpers
{
}
