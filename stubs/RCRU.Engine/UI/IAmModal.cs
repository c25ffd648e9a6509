namespace RCRU.Engine.UI
{
	public interface IAmModal
	{
	}
}
