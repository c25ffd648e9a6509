namespace RCRU.Engine.UI
{
	public interface IDrawableGameMenuHost
	{
	}
}
