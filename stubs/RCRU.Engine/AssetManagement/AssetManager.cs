// Stand-in for the game engine's asset manager: the game's asset packages are absent, so it holds nothing.
namespace RCRU.Engine.AssetManagement
{
	public class AssetManager
	{
	}
}
