namespace Pixel3D
{
	public class StateDebugView
	{
	}
}
