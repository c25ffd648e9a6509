namespace Pixel3D
{
	public class TagSet
	{
	}
}
