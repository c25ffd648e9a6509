namespace RCRU.Engine
{
	public class Ambulator
	{
	}
}
