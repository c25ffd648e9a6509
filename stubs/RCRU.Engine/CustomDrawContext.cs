namespace RCRU.Engine
{
	public class CustomDrawContext
	{
	}
}
