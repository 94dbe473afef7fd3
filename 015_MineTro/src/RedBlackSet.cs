#region

using System;

#endregion

/// <summary>
/// A red-black balanced sorted set.
/// </summary>
/// <typeparam name="T">
/// </typeparam>
internal class RedBlackSet<T> : SortedTree<T>
{
    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the RedBlackSet`1 class.
    /// </summary>
    public RedBlackSet()
    {
    }

    /// <summary>
    /// Initializes a new instance of the RedBlackSet`1 class.
    /// </summary>
    /// <param name="c">
    /// The c.
    /// </param>
    public RedBlackSet(Comparison<T> c)
        : this(new NodeChain<T>(c))
    {
    }

    /// <summary>
    /// Initializes a new instance of the RedBlackSet`1 class.
    /// </summary>
    /// <param name="c">
    /// The c.
    /// </param>
    public RedBlackSet(NodeChain<T> c)
        : base(c)
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Inserts the node impl.
    /// </summary>
    /// <param name="item">
    /// The item.
    /// </param>
    /// <param name="replaced">
    /// if set to <c>true</c> [replaced].
    /// </param>
    /// <returns>
    /// The Node.
    /// </returns>
    protected override TernaryTreeNode<T> InsertNode(T item, out bool replaced)
    {
        var result = base.InsertNode(item, out replaced);

        if (result == null)
        {
            return null;
        }

        if (replaced)
        {
            return result;
        }

        result.IsMarked = true;
        this.EnsurePropertyForLeaf(result);
        return result;
    }

    /// <summary>
    /// Removes the node impl.
    /// </summary>
    /// <param name="node">
    /// The node.
    /// </param>
    /// <returns>
    /// The TernaryTreeNode`1[`0] value.
    /// </returns>
    protected override TernaryTreeNode<T> RemoveNodeImpl(TernaryTreeNode<T> node)
    {
        var isRed = node.IsMarked;
        var parent = node.Middle;
        var side = node.Side;

        var n = base.RemoveNodeImpl(node);

        if (!isRed)
        {
            this.EnsurePropertyForRoot(n, side, parent);
        }

        return n;
    }

    protected void EnsurePropertyForLeaf(TernaryTreeNode<T> node)
    {
        if (this.IsRoot(node) || !node.Middle.IsMarked)
        {
            this.Root.Head.IsMarked = false;
            return;
        }

        var parent = node.Middle;
        var grandParent = parent.Middle;
        var uDir = parent.Side;
        var oppositeDir = TernaryTreeNode<T>.Opposite(uDir);
        var uncle = grandParent[oppositeDir];
        if (uncle != null && uncle.IsMarked)
        {
            grandParent.IsMarked = true;
            uncle.IsMarked = false;
            parent.IsMarked = false;

            this.EnsurePropertyForLeaf(grandParent);
            return;
        }

        if (node.Side == oppositeDir)
        {
            this.RotateNode(parent, uDir);
            this.EnsurePropertyForLeaf(parent);
            return;
        }

        this.RotateNode(grandParent, oppositeDir);

        grandParent.IsMarked = true;
        parent.IsMarked = false;
    }

    protected void EnsurePropertyForRoot(TernaryTreeNode<T> node, BlockType isLeft, TernaryTreeNode<T> parent)
    {
        if (this.IsRoot(node) || this.IsRed(node))
        {
            if (node != null)
            {
                node.IsMarked = false;
            }

            return;
        }

        var isRight = TernaryTreeNode<T>.Opposite(isLeft);
        var sibling = parent[isRight];

        if (sibling.IsMarked)
        {
            sibling.IsMarked = false;
            parent.IsMarked = true;
            this.RotateNode(parent, isLeft);
            this.EnsurePropertyForRoot(node, isLeft, parent);
            return;
        }

        if (!this.IsRed(sibling[isLeft]) && !this.IsRed(sibling[isRight]))
        {
            sibling.IsMarked = true;
            this.EnsurePropertyForRoot(parent, parent.Side, parent.Middle);
            return;
        }

        if (!this.IsRed(sibling[isRight]))
        {
            sibling[isLeft].IsMarked = false;
            sibling.IsMarked = true;
            this.RotateNode(sibling, isRight);
            sibling = parent[isRight];
        }

        sibling.IsMarked = parent.IsMarked;
        parent.IsMarked = false;
        sibling[isRight].IsMarked = false;

        this.RotateNode(parent, isLeft);

        this.Root.Head.IsMarked = false;
    }

    private bool IsRoot(TernaryTreeNode<T> c)
    {
        var root = this.Root.Head;

        if (c == null)
        {
            return root == null;
        }

        return c.Equals(root);
    }

    private bool IsRed(TernaryTreeNode<T> c)
    {
        if (c == null)
        {
            return false;
        }

        return c.IsMarked;
    }

    //// Implementation detail. This function balances a particular part of a subtree
    //// of the tree and returns the new root. [O(logn)]
    private TernaryTreeNode<T> RotateNode(TernaryTreeNode<T> c, BlockType d)
    {
        var dOpposite = TernaryTreeNode<T>.Opposite(d);

        var subRoot = c[dOpposite];
        this.SetChild(c, dOpposite, subRoot[d]);
        this.SetChild(c.Middle, c.Side, subRoot);
        this.SetChild(subRoot, d, c);

        this.SetNodeSize(c, 1 + this.NodeSize(c.Right) + this.NodeSize(c.Left));
        this.SetNodeSize(subRoot, 1 + this.NodeSize(subRoot.Right) + this.NodeSize(subRoot.Left));

        return subRoot;
    }

    #endregion
}
