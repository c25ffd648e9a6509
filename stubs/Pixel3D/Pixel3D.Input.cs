namespace Pixel3D.Input
{
}
