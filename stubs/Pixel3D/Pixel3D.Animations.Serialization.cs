namespace Pixel3D.Animations.Serialization
{
}
