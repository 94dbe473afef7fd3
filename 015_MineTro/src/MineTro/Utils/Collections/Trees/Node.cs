namespace MineTro.Utils.Collections.Trees
{
    /// <summary>
    /// A node of a <see cref="BinarySearchTree{T}"/>: its value, links, subtree size and colour.
    /// </summary>
    internal class Node<T>
    {
        public Node(T value)
        {
            Value = value;
            Weight = 1;
        }

        public T Value { get; set; }
        public Node<T> Left { get; set; }
        public Node<T> Right { get; set; }
        public Node<T> Parent { get; set; }
        public NodePointer Gender { get; set; }

        /// <summary>
        /// The number of nodes in the subtree under and including this one.
        /// </summary>
        public int Weight { get; set; }

        /// <summary>
        /// True for a red node of a red-black tree.
        /// </summary>
        public bool Color { get; set; }

        public bool HasLeft
        {
            get { return Left != null; }
        }

        public bool HasRight
        {
            get { return Right != null; }
        }

        public Node<T> this[NodePointer way]
        {
            get { return way == NodePointer.Left ? Left : way == NodePointer.Right ? Right : Parent; }
            set
            {
                if (way == NodePointer.Left) Left = value;
                else if (way == NodePointer.Right) Right = value;
                else Parent = value;
            }
        }

        public Node<T> LeftMost
        {
            get
            {
                var node = this;
                while (node.Left != null)
                    node = node.Left;
                return node;
            }
        }

        public Node<T> RightMost
        {
            get
            {
                var node = this;
                while (node.Right != null)
                    node = node.Right;
                return node;
            }
        }

        /// <summary>
        /// The node before this one in order.
        /// </summary>
        public Node<T> LeftValue
        {
            get { return Neighbour(NodePointer.Left); }
        }

        /// <summary>
        /// The node after this one in order.
        /// </summary>
        public Node<T> RightValue
        {
            get { return Neighbour(NodePointer.Right); }
        }

        private Node<T> Neighbour(NodePointer way)
        {
            var child = this[way];
            if (child != null)
                return way == NodePointer.Left ? child.RightMost : child.LeftMost;
            var node = this;
            while (node.Gender == way)
                node = node.Parent;
            return node.Parent;
        }

        /// <summary>
        /// Unlinks the node from its tree.
        /// </summary>
        public void Clear()
        {
            Left = Right = Parent = null;
            Weight = 1;
        }

        public static NodePointer OtherWay(NodePointer way)
        {
            return way == NodePointer.Left ? NodePointer.Right : way == NodePointer.Right ? NodePointer.Left : way;
        }
    }
}
