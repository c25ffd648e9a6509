namespace Pixel3D.Animations.Serialization
{
	public class ImageBundleManager
	{
	}
}
