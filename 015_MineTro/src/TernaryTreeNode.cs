using System;

/// <summary>
/// Class TernaryTreeNode.
/// </summary>
/// <typeparam name="T">The type of the node data.</typeparam>
internal class TernaryTreeNode<T>
    {
    private T refT;
    private TernaryTreeNode<T> nodeLeft;
    private TernaryTreeNode<T> nodeRight;
    private TernaryTreeNode<T> nodeMiddle;
    private BlockType side;
    private bool bMarked;
    private int nWeight = 1;

    // constructors

    /// <summary>
    /// Initializes an empty instance of the <see cref="TernaryTreeNode{T}" /> class.
    /// </summary>
    public TernaryTreeNode()
        {
        }

    /// <summary>
    /// Initializes a new instance of the <see cref="TernaryTreeNode{T}" /> class.
    /// </summary>
    /// <param name="dataOfNode">The data of node</param>
    public TernaryTreeNode( T dataOfNode )
        {
        refT = dataOfNode;
        }


    // properties

    /// <summary>
    /// Gets the data.
    /// </summary>
    /// <value>The data.</value>
    public T Value { get => refT; internal set => refT = value; }

    /// <summary>
    /// Determines whether the node has a link in the specified direction.
    /// </summary>
    /// <param name="way">The way</param>
    /// <returns><c>true</c> if the node has such a link; otherwise, <c>false</c>.</returns>
    internal bool HasChild(BlockType way)
        {
        switch(way)
            {
            case BlockType.Left: return nodeLeft != null;
            case BlockType.Right: return nodeRight != null;
            default: return nodeMiddle != null;
            }
        }

    /// <summary>
    /// Gets or sets the linked node in the specified direction.
    /// </summary>
    /// <param name="way">The way</param>
    /// <returns>TernaryTreeNode&lt;T&gt;.</returns>
    internal TernaryTreeNode<T> this[BlockType way]
        {
        get
            {
            switch(way)
                {
                case BlockType.Left: return nodeLeft;
                case BlockType.Right: return nodeRight;
                default: return nodeMiddle;
                }
            }
        set
            {
            switch (way)
                {
                case BlockType.Left: nodeLeft = value; break;
                case BlockType.Right: nodeRight = value; break;
                default: nodeMiddle = value; break;
                }
            }
        }

    /// <summary>
    /// Gets or sets the weight.
    /// </summary>
    /// <value>The weight.</value>
    internal int Weight { get => nWeight; set => nWeight = value; }

    /// <summary>
    /// Gets or sets a value indicating whether this node is marked.
    /// </summary>
    /// <value><c>true</c> if marked; otherwise, <c>false</c>.</value>
    internal bool IsMarked { get => bMarked; set => bMarked = value; }

    /// <summary>
    /// Gets the side on which this node hangs from its middle node.
    /// </summary>
    /// <value>The side.</value>
    public BlockType Side { get => side; internal set => side = value; }

    /// <summary>
    /// Refreshes the node.
    /// </summary>
    public void Refresh()
        {
        }

    /// <summary>
    /// Gets a value indicating whether this instance has a middle node.
    /// </summary>
    /// <value><c>true</c> if this instance has a middle node; otherwise, <c>false</c>.</value>
    internal bool HasMiddle => nodeMiddle != null;

    /// <summary>
    /// Gets or sets the middle node.
    /// </summary>
    /// <value>The middle node.</value>
    public TernaryTreeNode<T> Middle { get => nodeMiddle; internal set => nodeMiddle = value; }

    /// <summary>
    /// Gets a value indicating whether this instance has a left node.
    /// </summary>
    /// <value><c>true</c> if this instance has a left node; otherwise, <c>false</c>.</value>
    internal bool HasLeft => nodeLeft != null;

    /// <summary>
    /// Gets or sets the left node.
    /// </summary>
    /// <value>The left node.</value>
    public TernaryTreeNode<T> Left { get => nodeLeft; internal set => nodeLeft = value; }

    /// <summary>
    /// Gets a value indicating whether this instance has a right node.
    /// </summary>
    /// <value><c>true</c> if this instance has a right node; otherwise, <c>false</c>.</value>
    internal bool HasRight => nodeRight != null;

    /// <summary>
    /// Gets or sets the right node.
    /// </summary>
    /// <value>The right node.</value>
    public TernaryTreeNode<T> Right { get => nodeRight; internal set => nodeRight = value; }

    /// <summary>
    /// Gets the rightmost node.
    /// </summary>
    /// <value>The rightmost node.</value>
    public TernaryTreeNode<T> RightmostNode => FindExtremeNode(BlockType.Right);

    /// <summary>
    /// Gets the leftmost node.
    /// </summary>
    /// <value>The leftmost node.</value>
    public TernaryTreeNode<T> LeftmostNode => FindExtremeNode(BlockType.Left);

    /// <summary>
    /// Gets the last node along the middle links.
    /// </summary>
    /// <value>The last middle node.</value>
    public TernaryTreeNode<T> MiddleTail => FindExtremeNode(BlockType.Middle);

    /// <summary>
    /// Follows the links in the given direction as far as possible.
    /// </summary>
    /// <param name="way">The way</param>
    /// <returns>TernaryTreeNode&lt;T&gt;.</returns>
    internal TernaryTreeNode<T> FindExtremeNode( BlockType way )
        {
        TernaryTreeNode<T> result = this;
        switch (way)
            {
            case BlockType.Left:
                {
                while (result.nodeLeft != null)
                    {
                    result = result.nodeLeft;
                    }

                break;
                }
            case BlockType.Right:
                {
                while (result.nodeRight != null)
                    {
                    result = result.nodeRight;
                    }

                break;
                }
            default:
                {
                while (result.nodeMiddle != null)
                    {
                    result = result.nodeMiddle;
                    }

                break;
                }
            }

        return result;

        }

    /// <summary>
    /// Gets or sets the node on the opposite side of the middle node.
    /// </summary>
    /// <value>The mirrored node.</value>
    public TernaryTreeNode<T> Mirror
        {
        get
            {
            if (Middle == null) return null;
            return Middle[Opposite(Side)];
            }
        set
            {
            if (!HasMiddle) throw new InvalidOperationException();
            Middle[Opposite(Side)] = value;
            }
        }

    /// <summary>
    /// Gets the previous node.
    /// </summary>
    /// <value>The previous node.</value>
    public TernaryTreeNode<T> PreviousNode => FindNeighbor(BlockType.Left);

    /// <summary>
    /// Gets the next node.
    /// </summary>
    /// <value>The next node.</value>
    public TernaryTreeNode<T> NextNode => FindNeighbor(BlockType.Right);

    /// <summary>
    /// Finds the neighbouring node in the given direction.
    /// </summary>
    /// <param name="way">The way</param>
    /// <returns>TernaryTreeNode&lt;T&gt;.</returns>
    internal TernaryTreeNode<T> FindNeighbor( BlockType way )
        {
        if (way == BlockType.Middle) return Middle;

        TernaryTreeNode<T> result = this[way];
        if (result != null) return result.FindExtremeNode(Opposite(way));

        result = this;
        while (result.Side == way)
            {
            result = result.Middle;
            }

        return result.Middle;
        }

    /// <summary>
    /// Returns the opposite side.
    /// </summary>
    /// <param name="way">The way</param>
    /// <returns>BlockType.</returns>
    internal static BlockType Opposite( BlockType way )
        {
        switch (way)
            {
            case BlockType.Left: return BlockType.Right;
            case BlockType.Right: return BlockType.Left;
            default: return way;
            }
        }
    }
