namespace Pixel3D.Animations
{
	public struct Sprite
	{
	}
}
