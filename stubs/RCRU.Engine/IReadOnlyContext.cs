namespace RCRU.Engine
{
	public interface IReadOnlyContext
	{
	}
}
