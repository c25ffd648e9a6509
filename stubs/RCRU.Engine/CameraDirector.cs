namespace RCRU.Engine
{
	public class CameraDirector
	{
	}
}
