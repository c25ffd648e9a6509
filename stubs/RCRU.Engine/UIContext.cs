namespace RCRU.Engine.UI
{
	public class UIContext
	{
	}
}
