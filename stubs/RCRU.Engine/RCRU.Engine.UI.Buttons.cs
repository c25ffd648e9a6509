namespace RCRU.Engine.UI.Buttons
{
}
