namespace Pixel3D
{
	public class SimpleConsole
	{
	}
}
