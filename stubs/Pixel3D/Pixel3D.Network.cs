namespace Pixel3D.Network
{
}
