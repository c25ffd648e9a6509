namespace Pixel3D.Audio
{
}
