namespace RCRU.Engine.UI.Options
{
}
