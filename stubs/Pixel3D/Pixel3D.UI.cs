namespace Pixel3D.UI
{
}
