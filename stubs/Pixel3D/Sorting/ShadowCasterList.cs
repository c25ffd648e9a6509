// Stand-in for the Pixel3D engine: the list of things casting shadows each frame (the blank world registers nothing).
using System.Collections.Generic;

namespace Pixel3D.Sorting
{
	public class ShadowCasterList
	{
		private readonly List<object> items = new List<object>();

		public void Clear()
		{
			items.Clear();
		}
	}
}
