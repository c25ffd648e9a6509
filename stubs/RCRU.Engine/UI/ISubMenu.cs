// Stand-in for the game engine's UI: a menu shown inside another screen.
namespace RCRU.Engine.UI
{
	public interface ISubMenu
	{
		bool IsActive { get; }
	}
}
