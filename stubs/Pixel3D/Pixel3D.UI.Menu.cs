namespace Pixel3D.UI.Menu
{
}
