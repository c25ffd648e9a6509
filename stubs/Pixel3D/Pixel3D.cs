namespace Pixel3D
{
}
