/*
 * Sorted collection that keeps its items in a binary search tree ordered by the comparison held in
 * a TreeRoot, which also holds the top node and the count. Each node's Weight is kept as the size
 * of its subtree: inserts add one up the ancestor chain, removals subtract one, and NodeAt and
 * IndexOf use it to map between positions and nodes. Insertion goes through TreeFind, which
 * returns either the match or the node to attach under, then SetNode, which links the child and
 * records its parent and side. Removal first turns a two-child node into a simpler case, then
 * RemoveNodeImpl splices the node out. InsertNode and RemoveNodeImpl are virtual so subclasses can
 * rebalance after each change.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using MineTro.Utils.Collections.Generic;


namespace MineTro.Utils.Collections.Trees
{
    /// <summary>
    /// Positions follow the ordering, so the list members that set a position are not supported.
    /// </summary>
    internal class BinarySearchTree<T> : IList<T>
    {
        /// <summary>
        /// Several trees may be built over the same TreeRoot instance, and they then share nodes
        /// and count.
        /// </summary>
        TreeRoot<T> root;


        public BinarySearchTree()
            : this( (TreeRoot<T>)null )
        {}

        public BinarySearchTree( Comparison<T> cmp )
            : this( new TreeRoot<T>( cmp ) )
        {}

        /// <summary>
        /// A null argument is replaced by a new TreeRoot built with a null comparison, so root is
        /// never null after construction.
        /// </summary>
        public BinarySearchTree( TreeRoot<T> aRoot )
        {
            if( aRoot == null )
                aRoot = new TreeRoot<T>( null );
            this.root = aRoot;
        }


        public virtual TreeRoot<T> Root
        {
            get { return root; }
        }

        public Node<T> First
        {
            get
            {
                var firstNode = root.FirstNode;
                if( firstNode == null )
                    return null;
                return firstNode.LeftMost;
            }
        }

        public Node<T> Last
        {
            get
            {
                var firstNode = root.FirstNode;
                if( firstNode == null )
                    return null;
                return firstNode.RightMost;
            }
        }


        /// <summary>
        /// Equality and hash code come only from the root, so two trees over the same TreeRoot
        /// compare equal.
        /// </summary>
        public override bool Equals( object obj )
        {
            var t = obj as BinarySearchTree<T>;
            if( t == null )
                return false;
            return root.Equals( t.root );
        }

        public override int GetHashCode()
        {
            return root.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format( "{0}({1})", GetType().Name, root );
        }



        public Node<T> this[T key]
        {
            get
            {
                Node<T> node;
                // Find also returns 0 with a null node on an empty tree, so this returns null both
                // on a miss and when the tree is empty.
                if( Find( key, out node ) == 0 )
                    return node;
                else
                    return null;
            }
        }

        public virtual void Add( params T[] items )
        {
            foreach( var e in items )
                Insert( e );
        }

        public T[] ToArray()
        {
            int j = 0;
            T[] t = new T[Count];
            foreach( var e in this )
                t[j++] = e;
            return t;
        }

        /// <summary>
        /// An empty subtree counts as weight 0, so callers need no null checks on children.
        /// </summary>
        protected int NodeWeight( Node<T> node )
        {
            if( node == null )
                return 0;
            return node.Weight;
        }

        /// <summary>
        /// A null node is accepted only with a level of 0 or less, since an empty subtree cannot
        /// have a positive size.
        /// </summary>
        protected void SetWeight( Node<T> node, int level )
        {
            if( node == null )
            {
                if( level > 0 )
                    throw new SystemException( "corrupted" );
            }
            else
                node.Weight = level;
        }

        /// <summary>
        /// Used with +1 after attaching a child and -1 after detaching one, starting at the parent
        /// of the changed slot.
        /// </summary>
        protected void AddHierarchyWeight( Node<T> bottom, int num )
        {
            for( ; bottom != null; bottom = bottom.Parent )
                bottom.Weight += num;
        }


        /// <summary>
        /// Parent as the way makes the node the top of the tree and requires p to be null. Left or
        /// any unknown way attaches on the left. The node's Gender and Parent are then always
        /// rewritten, so later removals and rotations know which slot of the parent to change.
        /// </summary>
        protected void SetNode( Node<T> p, NodePointer way, Node<T> node )
        {
            switch( way )
            {
                case NodePointer.Parent:
                    if( p != null )
                        throw new System.InvalidOperationException();

                    if( node != null )
                    {
                        node.Parent = null;
                        node.Gender = NodePointer.Parent;
                    }

                    Root.FirstNode = node;
                    break;
                case NodePointer.Left:
                default:
                    p.Left = node;
                    break;
                case NodePointer.Right:
                    p.Right = node;
                    break;
            }

            if( node != null )
            {
                node.Gender = way;
                node.Parent = p;
            }
        }


        public Node<T> Insert( T item )
        {
            bool replace;
            return InsertNode( item, out replace );
        }

        protected virtual Node<T> InsertNode( T item, out bool replaced )
        {
            replaced = false;
            Node<T> node;

            var firstNode = root.FirstNode;
            if( firstNode == null )
            {
                // An empty tree gets the new node as its top with count 1, and there are no
                // ancestors whose weight needs raising.
                node = Root.CreateNode( item );
                SetNode( null, NodePointer.Parent, node );
                root.Count++;
                return node;
            }

            // With inserting set, an item that compares equal but is not Equals is treated as
            // greater, so such duplicates go to the right. The result is 0 only for an Equals
            // item, and firstNode is then that node. Otherwise firstNode is the node to attach
            // under.
            var cmp = TreeFind( true, root.Compare, item, out firstNode );

            if( cmp != 0 )
            {
                node = Root.CreateNode( item );
                if( cmp < 0 )
                    SetNode( firstNode, NodePointer.Left, node );
                else
                    SetNode( firstNode, NodePointer.Right, node );
                root.Count++;
                AddHierarchyWeight( firstNode, 1 );
                return node;
            }
            else
            {
                // An Equals item overwrites the stored value in place, leaving the count and the
                // weights unchanged.
                replaced = true;
                firstNode.Value = item;
                return firstNode;
            }
        }


        public bool Remove( T item )
        {
            Node<T> node;
            if( Find( item, out node ) == 0 )
            {
                // Find stops at the first node that compares equal, but an Equals item can sit
                // further along the RightValue chain. The walk stops with false once the
                // comparison is no longer 0.
                while( !Equals( item, node.Value ) )
                {
                    node = node.RightValue;
                    if( Root.Compare( node.Value, item ) != 0 )
                        return false;
                }
                RemoveNode( node );
                return true;
            }
            return false;
        }

        protected void RemoveNode( Node<T> node )
        {
            if( node == null )
                return;

            // When both children exist, the value of the LeftValue node is copied up and that node
            // is unlinked instead.
            if( node.HasLeft && node.HasRight )
            {
                var v = node.LeftValue;
                node.Value = v.Value;
                node = v;
            }

            RemoveNodeImpl( node );
            node.Clear();
            root.Count--;
        }

        /// <summary>
        /// removes the node passed in and puts its child in its place
        /// </summary>
        protected virtual Node<T> RemoveNodeImpl( Node<T> node )
        {
            // The right child is taken if present, otherwise the left one, which may be null for a
            // leaf.
            Node<T> child = node.Right;
            if( child == null )
                child = node.Left;

            SetNode( node.Parent, node.Gender, child );
            AddHierarchyWeight( node.Parent, -1 );

            return child;
        }


        public int Find( T item, out Node<T> node )
        {
            return Find( root.Compare, item, out node );
        }

        public virtual int Find<K>( Comparison<K, T> cmp, K key, out Node<T> node )
        {
            return TreeFind( false, cmp, key, out node );
        }

        /// <summary>
        /// TreeFind walks down from the top and returns 0 with the matching node, or returns the
        /// sign of the last comparison with node set to the last node visited, whose child on that
        /// side is empty. For example, with 5 at the top, 3 to its left and a search for 4: 4 &lt;
        /// 5 goes left, 4 &gt; 3 finds 3.Right empty, so it returns a positive value with node 3.
        /// </summary>
        int TreeFind<K>( bool inserting, Comparison<K, T> cmp, K key, out Node<T> node )
        {
            node = Root.FirstNode;
            while( node != null )
            {
                int v = cmp( key, node.Value );
                if( inserting && v == 0 )
                {
                    if( !Equals( key, node.Value ) )
                        v = 1;
                }

                if( v == 0 )
                    return 0;

                var next = v < 0 ? node.Left : node.Right;
                if( next == null )
                    return v;
                else
                    node = next;
            }
            return 0;
        }

        public bool Contains( T item )
        {
            Node<T> node;
            // The node check excludes the empty-tree case, where Find also returns 0.
            return Find( item, out node ) == 0 && node != null;
        }



        public T this[int index]
        {
            get
            {
                var node = NodeAt( index );
                return node.Value;
            }
        }

        /// <summary>
        /// Each step compares the index with the left subtree's weight. For example, with index 5
        /// and a left weight of 3, the index is neither smaller nor equal, so it becomes 5 - 4 = 1
        /// and the search continues on the right.
        /// </summary>
        public virtual Node<T> NodeAt( int index )
        {
            if( index < 0 || index >= Count )
                throw new ArgumentOutOfRangeException();

            var node = Root.FirstNode;
            while( node != null )
            {
                var leftWeight = NodeWeight( node.Left );
                if( index < leftWeight )
                    node = node.Left;
                else
                {
                    if( index == leftWeight )
                        return node;
                    index -= ( 1 + leftWeight );
                    node = node.Right;
                }
            }
            // Reached only when the weights do not match the shape of the tree.
            throw new SystemException( "corrupted" );
        }


        public int IndexOf( T item )
        {
            Node<T> node;
            if( Find( item, out node ) != 0 || node == null )
                return -1;
            return IndexOf( node );
        }

        /// <summary>
        /// Starts from the size of the left subtree, then climbs. Each time n is a right child, the
        /// parent and the parent's left subtree come before it. For example, a right child with 1
        /// node on its left, under a parent with 2 on its left, gives 1 + 1 + 2 = 4.
        /// </summary>
        public int IndexOf( Node<T> n )
        {
            if( n == null )
                return -1;
            var index = NodeWeight( n.Left );
            for( var node = n.Parent; node != null; node = n.Parent )
            {
                if( n.Gender == NodePointer.Right )
                    index += 1 + NodeWeight( node.Left );
                n = node;
            }
            // If the climb ends somewhere other than the top node, the node is not in this tree.
            if( n.Equals( Root.FirstNode ) )
                return index;
            return -1;
        }

        void IList<T>.Insert( int index, T item )
        {
            throw new NotSupportedException();
        }

        public void RemoveAt( int index )
        {
            RemoveNode( NodeAt( index ) );
        }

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



        public void Add( T item )
        {
            Insert( item );
        }

        public void Clear()
        {
            Root.Clear();
        }

        public void CopyTo( T[] array, int arrayIndex )
        {
            foreach( var item in this )
                array[arrayIndex++] = item;
        }

        public int Count
        {
            get { return Root.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Values come in the order in which Root enumerates its nodes, and both ToArray and CopyTo
        /// rely on this order.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            foreach( var s in Root )
                yield return s.Value;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
