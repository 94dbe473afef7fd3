/*
 * Wraps a SortedTree, built by a derived class's CreateTree, as a sorted IList whose order comes
 * from the comparer rather than from insertion position. Searches, matches and ranges locate a
 * node through the tree's Find or FindNode, then walk its NextNode or PreviousNode links. Every
 * mutating member checks a readonly flag first. AsReadonly returns a shallow copy with that flag
 * set, so both instances share one tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MineTro.Utils.Collections.Generic
{
	/// <summary>
	/// A tree based collection that can be indexed, or enumerated
	/// from any index, and operations may be performed in O(log n) time.
	/// </summary>
	/// <typeparam name="T">The element or key type.</typeparam>
	public abstract class TreeSet<T> : IList<T>
	{
		private SortedTree<T> tree;
		/// <summary>
		/// Only this flag separates a view from the original: Add, Remove, RemoveAt and Clear throw
		/// while it is true.
		/// </summary>
		private bool readOnly = false;
		/// <summary>
		/// Constructs a tree with default compararer.
		/// </summary>
		internal TreeSet() : this(null) { }
		/// <summary>
		/// Constructs a tree with custom comparer.
		/// </summary>
		internal TreeSet(Comparison<T> c)
		{
			// CreateTree runs before any derived constructor body, so an implementation must not
			// rely on the derived class's instance fields.
			tree = CreateTree(c);
		}
		internal SortedTree<T> Tree { get { return tree; } }
		/// <summary>
		/// Replicates this list, in a readonly mode.
		/// </summary>
		public TreeSet<T> AsReadonly()
		{
			// MemberwiseClone copies the tree reference, so later changes made through the
			// original still show through the readonly copy.
			var result = (TreeSet<T>)this.MemberwiseClone();
			result.readOnly = true;
			return result;
		}
		public void Add(params T[] items) { Add((IEnumerable<T>)items); }
		public void Add(IEnumerable<T> items)
		{
			foreach (T item in items)
				Add(item);
		}
		public T[] ToArray()
		{
			// The array is sized from Count up front, and the in-order enumeration then fills it
			// in ascending order.
			T[] result = new T[Count];
			int index = 0;
			foreach (T item in this)
				result[index++] = item;
			return result;
		}
		/// <summary>
		/// A new delegate is created on each call and bound to the root's Compare, the same
		/// comparison the searches below use.
		/// </summary>
		public System.Comparison<T> ElementComparison { get { return new System.Comparison<T>(this.tree.Root.Compare); } }
		/// <summary>
		/// Gets the index of the element in this sorted list, which is
		/// the greatest element whose cmp(e) &lt;= 0, where cmp(e) = comparer(item, e);
		/// or -1 if no elements are &lt;= item. 
		/// </summary>
		public int FloorIndex<K>(Comparison<K, T> comparer, K item)
		{
			if (comparer == null)
				throw new ArgumentNullException("comparer");

			// An empty tree has no node to anchor the search, so -1 is returned directly.
			if (Count == 0)
				return -1;
			TernaryTreeNode<T> node;
			int result = tree.Find(comparer, item, out node);
			int index = tree.IndexOfNode(node);
			// A negative Find result is taken to mean the item sorts before the found node, so the
			// floor is the previous index. Example: for [10,20,30] and 25, stopping at 30 with a
			// negative result gives 2-1=1, which is 20.
			if (result >= 0) return index;
			return index - 1;
		}
		/// <summary>
		/// Gets the index of the element in this sorted list, which is
		/// the least element greater than the given item; or Count if
		/// no elements are greater than item.
		/// </summary>
		public int CeilingIndex<K>(Comparison<K, T> comparer, K item)
		{
			if (comparer == null)
				throw new ArgumentNullException("comparer");

			// With no elements, Count (0) is the ceiling.
			if (Count == 0)
				return 0;
			TernaryTreeNode<T> node;
			int result = tree.Find(comparer, item, out node);
			int index = tree.IndexOfNode(node);
			// A negative result keeps the found node's index; a positive one moves one past it.
			if (result < 0) return index;
			else if (result > 0)
				return index + 1;
			// if there's equal elements, find the end of the list.
			while (node.NextNode != null && comparer(item, node.NextNode.Value) == 0)
				node = node.NextNode;
			// On an exact match, the loop above walks forward over equal neighbours, and the index
			// just past the last equal node is returned.
			return tree.IndexOfNode(node) + 1;
		}
		/// <summary>
		/// Gets the index of the element in this sorted list, which is
		/// the greatest element &lt;= the given item, or -1 if no such
		/// item exists.
		/// </summary>
		public int FloorIndex(T item) { return FloorIndex<T>(new Comparison<T, T>(tree.Root.Compare), item); }
		/// <summary>
		/// Gets the index of the element in this sorted list, which is
		/// the least element &gt; the given item, or Count if no such
		/// item exists.
		/// </summary>
		public int CeilingIndex(T item) { return CeilingIndex<T>(new Comparison<T, T>(tree.Root.Compare), item); }
		/// <summary>
		/// Enumerables all items matched with the given comparison.
		/// </summary>
		public IEnumerable<T> GetMatches<K>(Comparison<K, T> comparer, K item)
		{
			TernaryTreeNode<T> node;
			int result = tree.Find(comparer, item, out node);
			// Yields nothing unless Find reports an exact match; otherwise it yields that node and
			// then each following node that still compares equal.
			if (result != 0)
				yield break;
			yield return node.Value;
			while (node.NextNode != null && comparer(item, node.NextNode.Value) == 0)
			{
				node = node.NextNode;
				yield return node.Value;
			}
		}
		/// <summary>
		/// Enumerables all items equal to the given item.
		/// </summary>
		public IEnumerable<T> GetMatches(T item)
		{
			TernaryTreeNode<T> node;
			int result = tree.FindNode(item, out node);
			if (result != 0)
				yield break;
			yield return node.Value;
			while (node.NextNode != null && tree.Root.Compare(item, node.NextNode.Value) == 0)
			{
				node = node.NextNode;
				yield return node.Value;
			}
		}
		/// <summary>
		/// An enumerable wrapping this class, but in a reverse order.
		/// </summary>
		public IEnumerable<T> ReversedEnumerable
		{
			get
			{
				foreach (var node in tree.Root.ReversedNodes)
					yield return node.Value;
			}
		}
		public IEnumerable<T> GetEnumerable(T start)
		{
			TernaryTreeNode<T> node;
			int result = tree.FindNode(start, out node);
			// A positive result is taken to mean start sorts after the found node, so enumeration
			// begins at the next node.
			if (result > 0)
				node = node.NextNode;
			for (; node != null; node = node.NextNode)
				yield return node.Value;
		}
		public IEnumerable<T> GetEnumerable(T start, T end)
		{
			foreach (var item in GetEnumerable(start))
			{
				// The range includes end, and the first item beyond it ends the walk.
				if (tree.Root.Compare(item, end) <= 0)
					yield return item;
				else break;
			}
		}
		public IEnumerable<T> GetEnumerableAt(int startIndex)
		{
			// Walks forward from the node at startIndex through NextNode links, without further
			// searching.
			for (var node = tree.NodeAt(startIndex); node != null; node = node.NextNode)
				yield return node.Value;
		}
		public IEnumerable<T> GetReversedEnumerable(T start)
		{
			TernaryTreeNode<T> node;
			int result = tree.FindNode(start, out node);
			// Moving to the last equal node first means the backward walk passes every item equal
			// to start.
			if (result == 0)
			{
				// skip equal nodes forwards, so all of them are included.
				while (node.NextNode != null && tree.Root.Compare(node.NextNode.Value, start) == 0)
					node = node.NextNode;
			}
			// A negative result places start before the found node, so the walk begins one node
			// earlier.
			if (result < 0)
				node = node.PreviousNode;
			for (var n = node; n != null; n = n.PreviousNode)
				yield return n.Value;
		}
		public IEnumerable<T> GetReversedEnumerable(T start, T end)
		{
			foreach (var item in GetReversedEnumerable(start))
			{
				// The range includes end, and the first item below it stops the walk.
				if (tree.Root.Compare(item, end) >= 0)
					yield return item;
				else
					break;
			}
		}
		public IEnumerable<T> GetReversedEnumerableAt(int startIndex)
		{
			for (var node = tree.NodeAt(startIndex); node != null; node = node.PreviousNode)
				yield return node.Value;
		}
		#region IList<T> implementation

		public int IndexOf(T item)
		{
			return tree.IndexOf(item);
		}
		/// <summary>
		/// The position of an item is fixed by the comparer, so inserting at a given index is
		/// refused.
		/// </summary>
		void IList<T>.Insert(int index, T item)
		{
			throw new NotSupportedException();
		}
		public void RemoveAt(int index)
		{
			if (readOnly)
				throw new InvalidOperationException("This list is readonly, you can not modify its contents");
			tree.RemoveAt(index);
		}
		public T this[int index]
		{
			get
			{
				return tree.GetItemAt(index);
			}
		}
		/// <summary>
		/// The explicit setter refuses writes for the same reason, while reads go to the public
		/// indexer.
		/// </summary>
		T IList<T>.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				throw new NotSupportedException();
			}
		}
		#endregion
		#region ICollection<T> implementation

		public void Add(T item)
		{
			if (readOnly)
				throw new InvalidOperationException("This list is readonly, you can not modify its contents");
			tree.Add(item);
		}
		public void Clear()
		{
			if (readOnly)
				throw new InvalidOperationException("This list is readonly, you can not modify its contents");
			tree.Clear();
		}
		public bool Contains(T item)
		{
			return tree.Contains(item);
		}
		public void CopyTo(T[] array, int arrayIndex)
		{
			tree.CopyTo(array, arrayIndex);
		}
		public int Count
		{
			get
			{
				return tree.Count;
			}
		}
		public bool IsReadOnly
		{
			get
			{
				return readOnly;
			}
		}
		public bool Remove(T item)
		{
			if (readOnly)
				throw new InvalidOperationException("This list is readonly, you can not modify its contents");
			return tree.Remove(item);
		}
		#endregion
		#region IEnumerable implementation

		/// <summary>
		/// Enumeration is delegated to the tree, and ToArray relies on it to give ascending order.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			return tree.GetEnumerator();
		}

		#endregion
		#region IEnumerable implementation

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
		/// <summary>
		/// Creates the sorted tree, using specified comparer, if non-null.
		/// </summary>
		internal abstract SortedTree<T> CreateTree(Comparison<T> cmp);
	}
}
