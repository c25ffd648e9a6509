namespace RCRU
{
	public class UIContext
	{
	}
}
