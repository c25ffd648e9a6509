// Stand-in for the Pixel3D engine: the depth-sorted list of things to draw each frame (the blank world registers nothing).
using System.Collections.Generic;

namespace Pixel3D.Sorting
{
	public class SortedDrawList
	{
		private readonly List<object> items = new List<object>();

		public void Clear()
		{
			items.Clear();
		}
	}
}
