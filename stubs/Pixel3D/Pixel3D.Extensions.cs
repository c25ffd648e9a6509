namespace Pixel3D.Extensions
{
}
