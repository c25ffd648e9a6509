namespace RCRU.Engine
{
	public class XorShift
	{
	}
}
