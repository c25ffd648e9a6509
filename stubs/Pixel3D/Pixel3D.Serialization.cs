namespace Pixel3D.Serialization
{
}
