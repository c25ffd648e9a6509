namespace Pixel3D
{
	public class FixupXNAClock
	{
	}
}
