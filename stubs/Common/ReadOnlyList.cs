// Stand-in for the maker's Common library: a read-only view of a list.
using System.Collections;
using System.Collections.Generic;

namespace Common
{
	public struct ReadOnlyList<T> : IEnumerable<T>
	{
		private readonly List<T> list;

		public ReadOnlyList(List<T> list)
		{
			this.list = list;
		}

		public int Count => list == null ? 0 : list.Count;

		public T this[int index] => list[index];

		public List<T>.Enumerator GetEnumerator() => (list ?? new List<T>()).GetEnumerator();

		IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
