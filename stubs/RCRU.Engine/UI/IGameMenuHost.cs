namespace RCRU.Engine.UI
{
	public interface IGameMenuHost
	{
	}
}
