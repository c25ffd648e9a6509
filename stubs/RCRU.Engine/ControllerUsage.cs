namespace RCRU.Engine
{
	public class ControllerUsage
	{
	}
}
