using System;


namespace MineTro.Utils.Collections.Trees
{
	internal class RedBlackTree<T> : BinarySearchTree<T>
	{
		public RedBlackTree()
		{}

		public RedBlackTree( Comparison<T> cmp )
			: this( new TreeRoot<T>( cmp ) )
		{}

		public RedBlackTree( TreeRoot<T> root )
			: base( root )
		{}


		protected override Node<T> InsertNode( T item, out Boolean replaced )
		{
			var node = base.InsertNode( item, out replaced );
			if( node == null )
				return null;
			if( replaced )
				return node;
			node.Color = true;
			RedFixup( node );
			return node;
		}


		protected override Node<T> RemoveNodeImpl( Node<T> node )
		{
			var color = node.Color;
			var p = node.Parent;
			var gender = node.Gender;
			var rep = base.RemoveNodeImpl( node );
			if( !color )
				BlackFixup( rep, gender, p );
			return rep;
		}


		protected void RedFixup( Node<T> x )
		{
			if( IsRoot( x ) || !x.Parent.Color )
			{
				Root.FirstNode.Color = false;
				return;
			}

			var parent = x.Parent;
			var grand = parent.Parent;
			var parentWay = parent.Gender;
			var uncleWay = Node<T>.OtherWay( parentWay );
			var other = grand[uncleWay];

			if( other != null && other.Color )
			{
				// Case 1: (parent is red) and (uncle is red)
				grand.Color = true;
				other.Color = false;
				parent.Color = false;
				RedFixup( grand );
				return;
			}

			if( x.Gender == uncleWay )
			{
				// Case 2: (parent is red) and (uncle is black or null) , and x is uncle child
				Rotate( parent, parentWay );
				RedFixup( parent );
			}
			else
			{
				// Case 2: (parent is red) and (uncle is black or null) , and x is parent child
				Rotate( grand, uncleWay );
				grand.Color = true;
				parent.Color = false;
			}
		}

		protected void BlackFixup( Node<T> x, NodePointer left, Node<T> parent )
		{
			if( IsRoot( x ) || ColorOf( x ) )
			{
				if( x != null )
					x.Color = false;
				return;
			}

			var rightWay = Node<T>.OtherWay( left );
			var sibling = parent[rightWay];

			if( sibling.Color )
			{
				// Case 1: sibling is red
				sibling.Color = false;
				parent.Color = true;
				Rotate( parent, left );
				BlackFixup( x, left, parent );
				return;
			}

			// Invariant: the x has a black sibling now

			var lc = sibling[left];
			var rc = sibling[rightWay];

			if( !ColorOf( lc ) && !ColorOf( rc ) )
			{
				// Case 2: sibling has two black children
				sibling.Color = true;
				BlackFixup( parent, parent.Gender, parent.Parent );
				return;
			}

			// Invariant: the x has a black sibling, at least one of his children is red


			if( !ColorOf( sibling[rightWay] ) )
			{
				// Case 3: x is parent's left child, sibling is black ,
				// its right child is black, but left child is red

				lc.Color = false;
				sibling.Color = true;
				Rotate( sibling, rightWay );
				sibling = parent[rightWay];
			}

			// Case 3: x is parent' left child, sibling is black, its
			// right child is red

			// paint sibling as parent's color
			sibling.Color = parent.Color;
			// and parent as black
			parent.Color = false;
			// and sibling's right child as black
			sibling[rightWay].Color = false;

			// rotate the parent since we handled the black node count, the tree is now fixed
			Rotate( parent, left );

			Root.FirstNode.Color = false;
		}



		bool IsRoot( Node<T> x )
		{
			var firstNode = Root.FirstNode;
			if( x == null )
				return firstNode == null;
			return x.Equals( firstNode );
		}

		bool ColorOf( Node<T> n )
		{
			if( n == null )
				return false;
			return n.Color;
		}

		Node<T> Rotate( Node<T> x, NodePointer left )
		{
			var right = Node<T>.OtherWay( left );
			var y = x[right]; // right node
			var xP = x.Parent;
			var xGender = x.Gender;
			SetNode( x, right, y[left] );
			SetNode( xP, xGender, y );
			SetNode( y, left, x );
			SetWeight( x, 1 + NodeWeight( x.Right ) + NodeWeight( x.Left ) );
			SetWeight( y, 1 + NodeWeight( y.Right ) + NodeWeight( y.Left ) );
			return y;
		}
	}
}
