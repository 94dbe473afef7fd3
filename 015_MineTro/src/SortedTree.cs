using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MineTro.Utils.Collections.Generic;

/// <summary>
/// Provides a sorted binary tree that keeps subtree sizes, so that elements can also be reached by index.
/// </summary>
/// <typeparam name="T">The element type of the tree</typeparam>
internal class SortedTree<T> : IList<T>
{
    private NodeChain<T> mTree;
    #region Constructor
    public SortedTree()
        : this((NodeChain<T>)null)
    { }

    public SortedTree(Comparison<T> comparison)
        : this(new NodeChain<T>(comparison))
    {
    }

    public SortedTree(NodeChain<T> node)
    {
        if (node == null)
            node = new NodeChain<T>((Comparison<T>)null);

        mTree = node;
    }
    #endregion

    public virtual NodeChain<T> Root
    {
        get { return mTree; }
    }

    #region FirstNode
    public TernaryTreeNode<T> FirstNode
    {
        get {
            TernaryTreeNode<T> _c = mTree.Head;
            if (_c == null)
                return null;
            return _c.LeftmostNode;
        }
    }
    public TernaryTreeNode<T> LastNode
    {
        get
        {
            TernaryTreeNode<T> _c = mTree.Head;
            if (_c == null)
                return null;
            return _c.RightmostNode;
        }
    }
    #endregion

    #region Object overrides
    public override bool Equals(object obj)
    {
        SortedTree<T> t = obj as SortedTree<T>;
        if (t == null)
            return false;

        return mTree.Equals(t.mTree);
    }

    public override int GetHashCode()
    {
        return mTree.GetHashCode();
    }

    public override string ToString()
    {
        return string.Format(ResourceLoader.LookupString(21167), this.GetType().Name, mTree);
    }

    #endregion

    #region Tree manipulation
    /// <summary>
    /// 获得与指定元素匹配的节点
    /// </summary>
    /// <param name="key">要查找的元素</param>
    /// <returns>找到时返回该节点, 否则返回 null</returns>
    [IndexerName("NodeAtKey")]
    public TernaryTreeNode<T> this[T key]
    {
        get
        {
            TernaryTreeNode<T> mItem;
            int indx = FindNode(key, out mItem);
            if (indx == 0)
                return mItem;

            return null;
        }
    }

    #region Add method
    /// <summary>
    /// Add a number of new object to the tree. 
    /// </summary>
    /// <param name="items">The set of items to add to the tree.</param>
    public virtual void Add(params T[] items)
    {
        foreach (T item in items)
            this.InsertItem(item);
    }
    #endregion

    public T[] ToArray()
    {
        int i = 0;
        T[] array = new T[this.Count];

        foreach (T item in this)
        {
            array[i++] = item;
        }

        return array;
    }

    #region BinaryTreeOrder members
    /// <summary>
    /// Returns the size of the subtree rooted at the node
    /// </summary>
    /// <param name="node">the node whose subtree size is required</param>
    /// <returns>the size of the node's subtree, or zero when node is null.</returns>
    protected int NodeSize(TernaryTreeNode<T> node)
    {
        return node == null ? 0 : node.Weight;
    }

    /// <summary>
    /// Set the size of the subtree rooted at <paramref name="node"/>.
    /// </summary>
    /// <param name="node">the node whose subtree size is being set</param>
    /// <param name="size">the size of the tree.</param>
    /// <exception cref="SystemException">Thrown if node is null and size is greater than zero.</exception>
    /// <remarks>if node is null and size is zero then we are setting the size of an absent child and no action is necessary.</remarks>
    protected void SetNodeSize(TernaryTreeNode<T> node, int size)
    {
        if (node != null)
            node.Weight = size;
        else if (size > 0)
            throw new SystemException(ResourceLoader.LookupString(21152));
    }

    /// <summary>
    /// Adjust size counts from node all the way to the root.
    /// </summary>
    /// <param name="node">the node where size adjust starts</param>
    /// <param name="adjustBy">the value to adjust the size by.</param>
    protected void AddSizeToAncestors(TernaryTreeNode<T> node, int adjustBy)
    {
        while (node != null)
        {
            node.Weight += adjustBy;
            node = node.Middle;
        }
    }

    /// <summary>
    /// Inserts <paramref name="child"/> into the tree as a child of <paramref name="parent"/>.  The relevant direction is given
    /// by <paramref name="dir"/>.
    /// </summary>
    /// <param name="parent">the parent that node is inserted under</param>
    /// <param name="dir">the side of the parent where the child goes</param>
    /// <param name="child">the node that is being inserted as a child of the parent</param>
    protected void SetChild(TernaryTreeNode<T> parent, BlockType dir, TernaryTreeNode<T> child)
    {
        switch (dir)
        {
            case BlockType.Root:
                if (parent != null)
                    throw new InvalidOperationException();

                child = Root.Head = child;
                break;
            case BlockType.Left:
            default:
                parent.Left = child;
                break;
            case BlockType.Right:
                parent.Right = child;
                break;
        }

        if (child != null)
            child.Side = dir;
        else return;

        child.Middle = parent;
    }
    #endregion

    #region Insert Methods

    public TernaryTreeNode<T> InsertItem(T item)
    {
        bool replaced;
        return InsertNode(item, out replaced);
    }

    /// <summary>
    /// Insert a value into the binary tree.
    /// </summary>
    /// <param name="item">value to insert</param>
    /// <param name="replaced">true if node exists and was replaced; false otherwise</param>
    /// <returns>if replaced is false, a pointer to the newly inserted node, if replaced is true
    /// a pointer to the node that alrady existed</returns>
    protected virtual TernaryTreeNode<T> InsertNode(T item, out bool replaced)
    {
        replaced = false;
        TernaryTreeNode<T> node = mTree.Head;
        TernaryTreeNode<T> newNode;

        if (node == null)
        {
            // empty tree: the new node becomes the root
            newNode = Root.CreateNode(item);
            SetChild(null, BlockType.Root, newNode);
            mTree.Count += 1;
            return newNode;
        }

        TernaryTreeNode<T> existing = FindEqualNode(item);
        if (existing != null)
        {   // item already exists, replace it and return
            replaced = true;
            existing.Value = item;
            return existing;
        }

        int comparison = Find(true, new Comparison<T, T>(mTree.Compare), item, out node);

        // add a new node
        newNode = Root.CreateNode(item);
        if (comparison < 0)
            SetChild(node, BlockType.Left, newNode);
        else
            SetChild(node, BlockType.Right, newNode);
        mTree.Count += 1;
        AddSizeToAncestors(node, 1);

        return newNode;
    }

    #endregion

    #region Remove Methods
    /// <summary>
    /// Remove an item from the tree, returns true if item was in the tree; otherwise, it returns false.
    /// </summary>
    /// <param name="item">the item object to be removed from the tree.</param>
    /// <returns>true if item was in the tree and was successfully removed, otherwise it returns false.</returns>
    public bool Remove(T item)
    {
        TernaryTreeNode<T> node = FindEqualNode(item);
        if (node == null)
            return false;
        RemoveNode(node);
        return true;
    }

    /// <summary>
    /// Delete node x from the tree.
    /// </summary>
    /// <param name="node">The node that needs to be deleted</param>
    protected void RemoveNode(TernaryTreeNode<T> node)
    {
        if (node == null)
            return;

        if (node.HasLeft && node.HasRight)
        {
            TernaryTreeNode<T> next = node.PreviousNode;
            node.Value = next.Value;
            node = next;
        }
        RemoveNodeImpl(node);

        node.Refresh();

        mTree.Count -= 1;
    }

    protected virtual TernaryTreeNode<T> RemoveNodeImpl(TernaryTreeNode<T> node)
    {
        TernaryTreeNode<T> replacement = node.Right;
        if (replacement == null)
            replacement = node.Left;

        SetChild(node.Middle, node.Side, replacement);

        // now update size counts
        AddSizeToAncestors(node.Middle, -1);
        return replacement;
    }

    #endregion

    #region Search Methods
    /// <summary>
    /// 在树中检索指定的元素, 找到时返回 0 并给 node 赋值;
    /// 否则返回最后一次比较的结果, node 为最后访问的节点 (空树时返回 0, node 为 null)
    /// </summary>
    /// <param name="item"></param>
    /// <param name="node"></param>
    /// <returns></returns>
    public int FindNode(T item, out TernaryTreeNode<T> node)
    {
        return Find(mTree.Compare, item, out node);
    }

    /// <summary>
    /// 在当前树中以指定的比较函数查找指定的元素, 找到时返回 0 并给 node 赋值;
    /// 否则返回最后一次比较的结果, node 为最后访问的节点
    /// </summary>
    /// <param name="cmp">关键词比较函数</param>
    /// <param name="key">要查找的元素</param>
    /// <param name="node">找到的节点或最后访问的节点</param>
    /// <returns>找到时返回 0, 否则返回最后一次比较的结果</returns>
    public virtual int Find<K>(Comparison<K, T> cmp, K key, out TernaryTreeNode<T> node)
    {
        return Find(false, cmp, key, out node);
    }

    private TernaryTreeNode<T> FindEqualNode(T item)
    {
        // several nodes may compare equal; look for the one holding an equal value
        TernaryTreeNode<T> node;
        if (FindNode(item, out node) != 0 || node == null)
            return null;
        while (node.PreviousNode != null && Root.Compare(node.PreviousNode.Value, item) == 0)
            node = node.PreviousNode;
        while (node != null && Root.Compare(node.Value, item) == 0)
        {
            if (object.Equals(item, node.Value))
                return node;
            node = node.NextNode;
        }
        return null;
    }

    private int Find<K>(bool key, Comparison<K, T> cmp, K item, out TernaryTreeNode<T> node)
    {
        node = Root.Head;
        if (node == null)
            return 0;

        while (node != null)
        {
            int i = cmp(item, node.Value);

            if (key && i == 0 && !object.Equals(item, node.Value))
                i = 1;

            if (i == 0)
                return 0;

            TernaryTreeNode<T> child = i < 0 ? node.Left : node.Right;

            if (child == null)
                return i;

            node = child;
        }
        return 0;
    }

    /// <summary>
    /// Is the specified value present in the tree?
    /// </summary>
    /// <param name="item">the item to search for.</param>
    /// <returns>true if the specified value is present in the tree; false otherwise.</returns>
    public bool Contains(T item)
    {
        TernaryTreeNode<T> node;

        return FindNode(item, out node) == 0 && node != null;
    }
    #endregion

    #region Index-related functions
    /// <summary>
    /// Returns the value of the object at <paramref name="index"/>.
    /// </summary>
    /// <param name="index">The zero-based index of the element to get.</param>
    /// <returns>the value of the object at index.</returns>
    public T GetItemAt(int index)
    {
        TernaryTreeNode<T> node = NodeAt(index);
        return node.Value;
    }

    /// <summary>
    /// 获得指定索引的节点:
    /// 用各节点的子树大小来定位指定索引的节点
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">当指定的索引超出范围时</exception>
    /// <param name="index">指定的索引</param>
    /// <returns>返回指定索引的节点</returns>
    public virtual TernaryTreeNode<T> NodeAt(int index)
    {
        if (index < 0 || index >= Count)
            throw new ArgumentOutOfRangeException();

        TernaryTreeNode<T> node = Root.Head;
        while (node != null)
        {
            int cec = NodeSize(node.Left);
            if (index < cec)
            {
                node = node.Left;
            }
            else if (index == cec)
            {
                return node;
            }
            else
            {
                index -= (1 + cec);
                node = node.Right;
            }
        }
        throw new SystemException(ResourceLoader.LookupString(21152));
    }

    public int IndexOf(T item)
    {
        TernaryTreeNode<T> node;
        int i = FindNode(item, out node);
        if (node == null || i != 0)
            return -1;

        return IndexOfNode(node);
    }

    public int IndexOfNode(TernaryTreeNode<T> node)
    {
        if (node == null)
            return -1;

        int num = NodeSize(node.Left);
        TernaryTreeNode<T> parent = node.Middle;

        while (parent != null)
        {
            if (node.Side == BlockType.Right)
                num += 1 + NodeSize(parent.Left);

            node = parent;
            parent = node.Middle;
        }

        if (node.Equals(Root.Head))
            return num;

        return -1;
    }

    void IList<T>.Insert(int index, T item)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Removes the element at the specified index. 
    /// </summary>
    /// <param name="index">zero-based index.</param>
    public void RemoveAt(int index)
    {
        RemoveNode(NodeAt(index));
    }

    T IList<T>.this[int index]
    {
        get { return GetItemAt(index); }
        set { throw new NotSupportedException(); }
    }
    #endregion

    /// <summary>
    /// Adds an item to the tree.
    /// </summary>
    /// <param name="item">item to add to the tree.</param>
    public void Add(T item)
    {
        InsertItem(item);
    }

    /// <summary>
    /// Clear the contents of the tree.
    /// </summary>
    public void Clear()
    {
        Root.Clear();
    }

    /// <summary>
    /// Copies the elements of the tree to an Array, starting at a particular Array index.
    /// </summary>
    /// <param name="array">The one-dimensional Array that is the destination of the elements copied from the tree. The Array must have zero-based indexing.</param>
    /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
    public void CopyTo(T[] array, int arrayIndex)
    {
        foreach (T item in this)
        {
            array[arrayIndex++] = item;
        }
    }

    /// <summary>
    /// Gets the number of elements contained in the tree.
    /// </summary>
    /// <returns>return the number of elements contained in the tree.</returns>
    public int Count { get { return Root.Count; } }
    /// <summary>
    /// Returns true if the tree is read-only; otherwise, false.
    /// </summary>
    /// <returns>return true or false.</returns>
    public bool IsReadOnly { get { return false; } }

    #endregion

    #region IEnumerable<T> Members
    public IEnumerator<T> GetEnumerator()
    {
        foreach (var node in Root)
            yield return node.Value;
    }

    #endregion

    #region IEnumerable Members
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }
    #endregion
}
