namespace Pixel3D
{
	public class FadeEffect
	{
	}
}
