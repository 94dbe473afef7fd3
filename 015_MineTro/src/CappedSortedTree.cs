using System;
using MineTro.Utils.Collections.Generic;

/// <summary>
/// The CappedSortedTree class implements a splay tree, which is a self-optimizing binary search
/// tree where all accesses go via rotates so that recently accessed nodes are near
/// the root.  When the count exceeds the capacity, nodes are evicted.
/// </summary>
internal class CappedSortedTree<T> : SortedTree<T>
{
    #region private members
    int mMaxCount = 256;
    #endregion

    #region constructors
    public CappedSortedTree()
    {}

    public CappedSortedTree(Comparison<T> comparison)
        : this(new NodeChain<T>(comparison))
    {
    }

    public CappedSortedTree(NodeChain<T> node)
        : base(node)
    {
    }


    #endregion

    /// <summary>
    /// Get/Set the tree's capacity, that is, the number of items it can contain.
    /// Setting it evicts nodes until the count fits.
    /// </summary>
    public int Capacity
    {
        get {
            return mMaxCount;
        }
        set {
            if (value < 8)
                throw new ArgumentOutOfRangeException(ResourceLoader.LookupString(21235));
            mMaxCount = value;

            while (Count > mMaxCount)
                RemoveNode(SelectEvictionNode());
        }
    }

    #region overridden methods
    /// <summary>
    /// Insert a value into the tree.  This overidden version also does a splay
    /// after the insertion, so the inserted value (or its duplicate)
    /// is put to the root of the tree.  Moreover, while the count exceeds the capacity,
    /// nodes are evicted.
    /// </summary>
    /// <param name="item">value to insert</param>
    /// <param name="replaced">true if the node existed and was replaced; false otherwise</param>
    /// <returns>the inserted or replaced node</returns>
    protected override TernaryTreeNode<T> InsertNode(T item, out bool replaced)
    {
        TernaryTreeNode<T> node = base.InsertNode(item, out replaced);

        // splay the current node to the root
        Splay(node);

        while (Count > Capacity)
            RemoveNode(SelectEvictionNode());

        return node;
    }
    
    /// <summary>
    /// Find an item in the tree and then splay the reached node to the root.
    /// </summary>
    /// <param name="cmp">The comparison used for the search</param>
    /// <param name="key">The item to find</param>
    /// <param name="node">Where the found node is placed</param>
    /// <returns>0 if the node was found</returns>
    public override int Find<K>(Comparison<K, T> cmp, K key, out TernaryTreeNode<T> node)
    {
        int i = base.Find<K>(cmp, key, out node);
        // splay the node to the root
        Splay(node);
        return i;
    }

    public override TernaryTreeNode<T> NodeAt(int index)
    {
        TernaryTreeNode<T> node = base.NodeAt(index);

        Splay(node);

        return node;
    }
    #endregion


    #region splaying methods
    /// <summary>
    /// Performs a single rotate of the node over its parent, either left or right.
    /// </summary>
    /// <param name="node">The node to rotate</param>
    private void Rotate(TernaryTreeNode<T> node)
    {
        TernaryTreeNode<T> parent = node.Middle;
        if (parent == null)
            return;

        BlockType side = node.Side;
        BlockType opposite = TernaryTreeNode<T>.Opposite(side);

        SetChild(parent, side, node[opposite]);
        SetChild(parent.Middle, parent.Side, node);
        SetChild(node, opposite, parent);

        // we now need to rejig the sizes of the nodes
        SetNodeSize(parent, 1 + NodeSize(parent.Right) + NodeSize(parent.Left));
        SetNodeSize(node, 1 + NodeSize(node.Right) + NodeSize(node.Left));
    }

    /// <summary>
    /// Using a combination of zigs, zig-zigs, and zig-zags, make sure that
    /// the node is at the root of the tree, so that it is faster to access
    /// it again.
    /// </summary>
    /// <param name="node">The node to splay to the root</param>
    public void Splay(TernaryTreeNode<T> node)
    {
        if (node == null)
            return;

        // loop until we have moved the node to the root position
        TernaryTreeNode<T> parent;
        while ((parent = node.Middle) != null)
        {
            if (parent.Side == node.Side)
                Rotate(parent);
            else if (parent.HasMiddle)
                Rotate(node);

            Rotate(node);
        }
    }

    /// <summary>
    /// Picks the node to evict when the tree is over capacity.
    /// </summary>
    public TernaryTreeNode<T> SelectEvictionNode()
    {
        return SelectEvictionNodes(6);
    }

    /// <summary>
    /// Walks the tree level by level, keeping at most <paramref name="count"/> nodes per level,
    /// and returns the first node of the deepest level reached.
    /// </summary>
    /// <param name="count">the maximum number of nodes kept per level</param>
    public TernaryTreeNode<T> SelectEvictionNodes(int count)
    {
        TernaryTreeNode<T>[] nextLevel = new TernaryTreeNode<T>[count];
        TernaryTreeNode<T>[] level = new TernaryTreeNode<T>[count];

        TernaryTreeNode<T> root = Root.Head;
        if (root == null)
            return null;

        nextLevel[0] = root;
        int levelSize = 1;
        while (levelSize > 0)
        {
            TernaryTreeNode<T>[] swap = nextLevel;
            nextLevel = level;
            level = swap;

            int found = 0;
            for (int i = 0; i < levelSize && found < count; i++)
            {
                if (level[i].HasLeft)
                    nextLevel[found++] = level[i].Left;
                if (found < count && level[i].HasRight)
                    nextLevel[found++] = level[i].Right;
            }
            levelSize = found;
        }
        return level[0];
    }

    #endregion
}
