// Stand-in for the Pixel3D engine: an unordered set of tags naming an animation or attachment, and a lookup keyed by it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pixel3D
{
	public class TagSet : IEquatable<TagSet>
	{
		private readonly string[] tags, sorted;

		public TagSet(params string[] tags)
		{
			this.tags = (tags ?? new string[0]).Where(t => !string.IsNullOrEmpty(t)).Distinct().ToArray();
			sorted = this.tags.OrderBy(t => t, StringComparer.Ordinal).ToArray();
		}

		public bool Equals(TagSet other) => other != null && sorted.SequenceEqual(other.sorted);
		public override bool Equals(object obj) => Equals(obj as TagSet);
		public override int GetHashCode() => sorted.Aggregate(17, (h, t) => h * 31 + t.GetHashCode());
		public override string ToString() => string.Join(" ", tags);
	}

	// Finds a value by tags; a missing one is made by the given factory (and kept) or is default. What each program happened to
	// look up is not part of a game state that peers compare.
	public class TagLookup<T>
	{
		[NonSerialized] private readonly Dictionary<TagSet, T> items = new Dictionary<TagSet, T>();
		private readonly Func<T> makeMissing;

		public TagLookup(Func<T> makeMissing = null)
		{
			this.makeMissing = makeMissing;
		}

		public T this[TagSet tags]
		{
			get
			{
				lock (items)
				{
					if (!items.TryGetValue(tags, out T value) && makeMissing != null)
					{
						items[tags] = value = makeMissing();
					}
					return value;
				}
			}
			set
			{
				lock (items)
				{
					items[tags] = value;
				}
			}
		}

		public T this[string tag]
		{
			get => this[new TagSet(tag)];
			set => this[new TagSet(tag)] = value;
		}
	}
}
