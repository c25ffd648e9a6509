namespace Pixel3D
{
	public class Palette
	{
	}
}
