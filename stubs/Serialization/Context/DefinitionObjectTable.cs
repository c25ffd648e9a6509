// Stand-in for the maker's Serialization library: the objects of the definitions, which a game state refers to by index.
using System.Collections.Generic;

namespace Serialization.Context
{
	public class DefinitionObjectTable
	{
		readonly Dictionary<object, int> indices = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
		internal readonly List<object> objects = new List<object>();

		public DefinitionObjectTable(IEnumerable<object> objects)
		{
			foreach (var o in objects)
				if (indices.TryAdd(o, indices.Count))
					this.objects.Add(o);
		}

		public bool TryGetIndex(object o, out int index)
		{
			return indices.TryGetValue(o, out index);
		}
	}
}
