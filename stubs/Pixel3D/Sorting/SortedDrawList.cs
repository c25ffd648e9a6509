namespace Pixel3D.Sorting
{
	public class SortedDrawList
	{
	}
}
