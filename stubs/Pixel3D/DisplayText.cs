namespace Pixel3D
{
	public class DisplayText
	{
	}
}
