namespace RCRU.Engine
{
	public class FadeDirector
	{
	}
}
