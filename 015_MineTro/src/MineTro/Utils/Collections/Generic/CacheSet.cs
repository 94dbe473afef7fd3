using System;
using System.Diagnostics.CodeAnalysis;

namespace MineTro.Utils.Collections.Generic {
	/// <summary>
	/// This class defines a set (unique values only)
	/// with a maximum amount of elements.
	/// </summary>
	public class CacheSet<T> : TreeSet<T> {
		public CacheSet() : this(256, null) { }
		public CacheSet(int maxSize) : this(maxSize, null) { }
		public CacheSet(Comparison<T> comparer) : this(256, comparer) { }
		public CacheSet(int maxSize, Comparison<T> comparer) : base(comparer) { this.MaxSize = maxSize; }

		internal override SortedTree<T> CreateTree(Comparison<T> cmp) {
			return new CappedSortedTree<T>(cmp);
		}

		public int MaxSize {
			get { return ((CappedSortedTree<T>)base.Tree).Capacity; }
			set {
				if (this.IsReadOnly) {
					throw new InvalidOperationException();
				}

				((CappedSortedTree<T>)base.Tree).Capacity = value;
			}
		}
	}
}
