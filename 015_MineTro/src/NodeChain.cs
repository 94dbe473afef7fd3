using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The root of a <see cref="SortedTree{T}"/>: its head node, element count and comparison; enumerates the nodes in order.
/// </summary>
/// <typeparam name="T">The element type of the tree</typeparam>
internal class NodeChain<T> : IEnumerable<TernaryTreeNode<T>>
{
    private readonly Comparison<T> comparison;

    public NodeChain(Comparison<T> comparison)
    {
        this.comparison = comparison ?? Comparer<T>.Default.Compare;
    }

    public TernaryTreeNode<T> Head { get; set; }

    public int Count { get; set; }

    public int Compare(T x, T y)
    {
        return comparison(x, y);
    }

    public virtual TernaryTreeNode<T> CreateNode(T item)
    {
        return new TernaryTreeNode<T>(item);
    }

    public void Clear()
    {
        Head = null;
        Count = 0;
    }

    public IEnumerable<TernaryTreeNode<T>> ReversedNodes
    {
        get
        {
            for (var node = Head == null ? null : Head.RightmostNode; node != null; node = node.PreviousNode)
                yield return node;
        }
    }

    public IEnumerator<TernaryTreeNode<T>> GetEnumerator()
    {
        for (var node = Head == null ? null : Head.LeftmostNode; node != null; node = node.NextNode)
            yield return node;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
