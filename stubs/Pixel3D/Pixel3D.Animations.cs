namespace Pixel3D.Animations
{
}
