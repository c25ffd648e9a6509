namespace Pixel3D
{
	public struct Position
	{
	}
}
