using System;
using System.Collections;
using System.Collections.Generic;

namespace MineTro.Utils.Collections.Trees
{
    /// <summary>
    /// The root of a <see cref="BinarySearchTree{T}"/>: its first node, element count and comparison; enumerates the nodes in order.
    /// </summary>
    internal class TreeRoot<T> : IEnumerable<Node<T>>
    {
        private readonly Comparison<T> comparison;

        public TreeRoot(Comparison<T> comparison)
        {
            this.comparison = comparison ?? Comparer<T>.Default.Compare;
        }

        public Node<T> FirstNode { get; set; }

        public int Count { get; set; }

        public int Compare(T x, T y)
        {
            return comparison(x, y);
        }

        public virtual Node<T> CreateNode(T item)
        {
            return new Node<T>(item);
        }

        public void Clear()
        {
            FirstNode = null;
            Count = 0;
        }

        public IEnumerator<Node<T>> GetEnumerator()
        {
            for (var node = FirstNode == null ? null : FirstNode.LeftMost; node != null; node = node.RightValue)
                yield return node;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
