namespace Pixel3D.Sorting
{
	public class ShadowCasterList
	{
	}
}
