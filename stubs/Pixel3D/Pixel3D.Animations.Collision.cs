namespace Pixel3D.Animations.Collision
{
}
