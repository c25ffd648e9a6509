namespace Pixel3D.UI.Debug
{
}
