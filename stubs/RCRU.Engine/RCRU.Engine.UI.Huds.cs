namespace RCRU.Engine.UI.Huds
{
}
