namespace RCRU.Engine.AssetManagement
{
	public class AssetManager
	{
	}
}
