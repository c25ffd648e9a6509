namespace Pixel3D.UI.Patching
{
}
