namespace Pixel3D
{
	public class Camera
	{
	}
}
