/*
 * Shows a tree of TopicNode items, loading the Root into the tree control and attaching each
 * item's children only when that item is expanded. Storyboards animate opacity, height ratio and
 * visibility on expand and collapse. Selection lives in the nodes' IsSelected flags. Mouse and
 * keyboard handlers do plain clicks, Ctrl toggling, Shift ranges and arrow moves, using
 * lastSelectedNode as the anchor and walking visible rows through the model's expansion state.
 * In-place editing goes through the items' IEditableCollectionView, and drag-and-drop is switched
 * off while an edit is open. Structural and size changes schedule a refresh of the header's
 * auto-sized column widths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using LearnWPF.Effects;
using MineTro.Common;
using MineTro.Data;
using System.Collections.ObjectModel;
using MineTro.Controller;
using MineTro.Wpf.Controls;

namespace MineTro.Gui
{
	/// <summary>
	/// Interaction logic for OutlineView.xaml
	/// </summary>
	public partial class OutlineView : UserControl
	{
		/// <summary>
		/// Length in seconds of every expand and collapse animation, and also the key time at which
		/// the collapse hides the content.
		/// </summary>
		const double showHideDuration = 0.25;

		/// <summary>
		/// Set when Root is assigned before the control has loaded. The Loaded handler then calls
		/// LoadTopicNode and clears the flag, because LoadTopicNode needs generated item
		/// containers.
		/// </summary>
		bool reload;

		#region Show / Hide SubItems Animation

		Storyboard _hideSubItemsStoryboard;
		/// <summary>
		/// Built once on first use and reused for every collapse. Its animations have no target
		/// name, so Begin(ratio) applies them to the element passed in, and one storyboard can
		/// serve every item.
		/// </summary>
		Storyboard hideSubItemsStoryboard
		{
			get
			{
				if( _hideSubItemsStoryboard == null )
				{
					_hideSubItemsStoryboard = new Storyboard();

					DoubleAnimation opacityAnimation = new DoubleAnimation( 1, 0, new Duration( TimeSpan.FromSeconds( showHideDuration ) ) );
					// Has only a To value of 0, so a collapse starts from the current ratio. A
					// collapse during a running expand therefore shrinks from the partly opened
					// height.
					DoubleAnimation heightAnimation = new DoubleAnimation( 0, new Duration( TimeSpan.FromSeconds( showHideDuration ) ) );

					Storyboard.SetTargetProperty( opacityAnimation, new PropertyPath( ContentControl.OpacityProperty ) );
					Storyboard.SetTargetProperty( heightAnimation, new PropertyPath( SizeRatioDecorator.HeightRatioProperty ) );

					ObjectAnimationUsingKeyFrames visibilityAnimation = new ObjectAnimationUsingKeyFrames() { Duration = new Duration( TimeSpan.FromSeconds( showHideDuration ) ) };
					Storyboard.SetTargetProperty( visibilityAnimation, new PropertyPath( ContentControl.VisibilityProperty ) );
					// The switch to Collapsed is keyed at the end of the duration, so the content
					// stays visible while it fades and shrinks.
					visibilityAnimation.KeyFrames.Add( new DiscreteObjectKeyFrame( Visibility.Collapsed, KeyTime.FromTimeSpan( TimeSpan.FromSeconds( showHideDuration ) ) ) );

					_hideSubItemsStoryboard.Children.Add( opacityAnimation );
					_hideSubItemsStoryboard.Children.Add( heightAnimation );
					_hideSubItemsStoryboard.Children.Add( visibilityAnimation );
				}
				return _hideSubItemsStoryboard;
			}
		}

		Storyboard _showSubItemsStoryboard;
		Storyboard showSubItemsStoryboard
		{
			get
			{
				if( _showSubItemsStoryboard == null )
				{
					_showSubItemsStoryboard = new Storyboard();

					DoubleAnimation opacityAnimation = new DoubleAnimation( 0, 1, new Duration( TimeSpan.FromSeconds( showHideDuration ) ) );
					// Unlike the hide animation, this one has an explicit From of 0, so every
					// expand grows from fully closed.
					DoubleAnimation heightAnimation = new DoubleAnimation( 0, 1, new Duration( TimeSpan.FromSeconds( showHideDuration ) ) );

					Storyboard.SetTargetProperty( opacityAnimation, new PropertyPath( ContentControl.OpacityProperty ) );
					Storyboard.SetTargetProperty( heightAnimation, new PropertyPath( SizeRatioDecorator.HeightRatioProperty ) );

					ObjectAnimationUsingKeyFrames visibilityAnimation = new ObjectAnimationUsingKeyFrames() { Duration = new Duration( TimeSpan.FromSeconds( showHideDuration ) ) };
					Storyboard.SetTargetProperty( visibilityAnimation, new PropertyPath( ContentControl.VisibilityProperty ) );
					// Visible is keyed at time 0 so the content is shown before it fades and grows
					// in.
					visibilityAnimation.KeyFrames.Add( new DiscreteObjectKeyFrame( Visibility.Visible, KeyTime.FromTimeSpan( TimeSpan.FromSeconds( 0 ) ) ) );

					_showSubItemsStoryboard.Children.Add( opacityAnimation );
					_showSubItemsStoryboard.Children.Add( heightAnimation );
					_showSubItemsStoryboard.Children.Add( visibilityAnimation );
				}
				return _showSubItemsStoryboard;
			}
		}

		#endregion

		#region Root dependency property

		/// <summary>
		/// Each change goes through RootPropertyChanged to OnRootChanged, which unloads the old
		/// root and loads the new one.
		/// </summary>
		public static readonly DependencyProperty RootProperty = DependencyProperty.Register( "Root", typeof( TopicNode ), typeof( OutlineView ), new PropertyMetadata( null, RootPropertyChanged ) );

		public TopicNode Root
		{
			get { return (TopicNode)GetValue( RootProperty ); }
			set { SetValue( RootProperty, value ); }
		}

		#endregion

		#region Root routed event (with private handler)

		/// <summary>
		/// Bubbling event raised after each Root change, once the old root has been unloaded and
		/// the new one loaded.
		/// </summary>
		public static readonly RoutedEvent RootChangedEvent =
			EventManager.RegisterRoutedEvent( "RootChanged", RoutingStrategy.Bubble, typeof( RoutedPropertyChangedEventHandler<TopicNode> ), typeof( OutlineView ) );
		public event RoutedPropertyChangedEventHandler<TopicNode> RootChanged
		{
			add { AddHandler( RootChangedEvent, value ); }
			remove { RemoveHandler( RootChangedEvent, value ); }
		}

		/// <summary>
		/// Container of the root row. Its own Expanded and Collapsed handlers trigger the column
		/// width refresh. It is set in LoadTopicNode and cleared in UnloadTopicNode.
		/// </summary>
		TreeViewItemMultiSelect firstTreeViewItem;
		/// <summary>
		/// Where the left button was pressed on an already selected node; compared on release to
		/// tell a click from a drag.
		/// </summary>
		Point mouseDownPosition;
		public static readonly double IndentSize = 19.0;
		/// <summary>
		/// Anchor for Shift range selection and arrow moves. It is updated by clicks, Ctrl toggles
		/// and arrow moves, and when a node becomes the only selected one.
		/// </summary>
		TopicNode lastSelectedNode;
		private GridViewHeaderRowPresenter _HeadPresenter;
		private ScrollViewer _treeListScrollViewer;

		/// <summary>
		/// Unloads first so the old root's handlers are detached before the new root attaches its
		/// own. The event is raised last so listeners see the new tree already loaded.
		/// </summary>
		protected virtual void OnRootChanged( TopicNode oldValue, TopicNode newValue )
		{
			if( oldValue != null )
			{
				TopicNode oldRoot = oldValue;
				UnloadTopicNode( oldRoot );
			}

			if( newValue != null )
			{
				TopicNode newRoot = newValue;
				LoadTopicNode( newRoot );
			}

			var args = new RoutedPropertyChangedEventArgs<TopicNode>( oldValue, newValue );
			args.RoutedEvent = RootChangedEvent;

			RaiseEvent( args );
		}

		private static void RootPropertyChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
		{
			( sender as OutlineView ).OnRootChanged( (TopicNode)e.OldValue, (TopicNode)e.NewValue );
		}

		/// <summary>
		/// Detaches each handler LoadTopicNode attached and clears ItemsSource, dropping the tree's
		/// bindings to the old nodes. _itemsCollectionView becomes null, and BeginEdit, EndEdit and
		/// CancelEdit dereference it, so they need a loaded root.
		/// </summary>
		private void UnloadTopicNode( TopicNode oldRoot )
		{
			oldRoot.PreviewIsSelectedChanged -= topicNode_PreviewIsSelectedChanged;
			oldRoot.OutlineView.IsEditingChanged -= OutlineView_IsEditingChanged;
			oldRoot.TopicNodeAdded -= TopicNodeAdded;
			oldRoot.TopicNodeRemoved -= TopicNodeRemoved;

			if( firstTreeViewItem != null )
			{
				firstTreeViewItem.Expanded -= firstTreeViewItem_Expanded;
				firstTreeViewItem.Collapsed -= firstTreeViewItem_Collapsed;
			}
			firstTreeViewItem = null;
			_itemsCollectionView = null;
			_outlineTreeView.ItemsSource = null; // unload bindings
		}

		private void LoadTopicNode( TopicNode newRoot )
		{
			// Containers cannot be found before loading, so the work is deferred to the Loaded
			// handler through the reload flag.
			if( !this.IsLoaded )
			{
				this.reload = true;
				return;
			}

			MineTro.Data.OutlineView ov = newRoot.OutlineView;
			ov.IsExpanded = true;
			// The root is wrapped in a one-item collection so the tree shows it as its single top
			// row.
			_outlineTreeView.ItemsSource = new ObservableCollection<TopicNode>( new[] { newRoot } );
			_itemsCollectionView = CollectionViewSource.GetDefaultView( _outlineTreeView.Items ) as System.ComponentModel.IEditableCollectionView;
			// Forces container generation now, so ContainerFromIndex(0) can return the root's row
			// rather than null.
			_outlineTreeView.UpdateLayout();
			firstTreeViewItem = _outlineTreeView.ItemContainerGenerator.ContainerFromIndex( 0 ) as TreeViewItemMultiSelect;
			if( firstTreeViewItem != null )
			{
				firstTreeViewItem.Expanded += firstTreeViewItem_Expanded;
				firstTreeViewItem.Collapsed += firstTreeViewItem_Collapsed;
				firstTreeViewItem.IsExpanded = true;
				// The root's children are attached directly because other rows get their
				// ItemsSource only when expanded in treeViewItem_Expanded.
				firstTreeViewItem.ItemsSource = Root.SubTopics;
			}

			newRoot.TopicNodeAdded += TopicNodeAdded;
			newRoot.TopicNodeRemoved += TopicNodeRemoved;
			Selection.Clear();
			newRoot.OutlineView.IsEditingChanged += OutlineView_IsEditingChanged;
			newRoot.PreviewIsSelectedChanged += topicNode_PreviewIsSelectedChanged;
		}

		#endregion

		#region Selection methods

		/// <summary>
		/// Recomputed on each access by scanning every node under Root for IsSelected and returning
		/// a new list. Changing the list does not change the selection, and it is empty when Root
		/// is null. Order follows AllTopicNodesIncludingSelf, so Last() means last in that order.
		/// </summary>
		public IList<TopicNode> Selection
		{
			get
			{
				return Root == null ? new List<TopicNode>()
					: Root.AllTopicNodesIncludingSelf.Where( node => node.IsSelected ).ToList();
			}
		}

		public void ClearSelection()
		{
			_outlineTreeView.Focus();
			// Clears the model flags and then the tree control's own stored selection, so both
			// agree afterwards.
			Selection.ToArray().ForEach( node => node.IsSelected = false );
			_outlineTreeView.ClearSelectedItems(); // clears the stored list of selected items
		}

		public void Select( IEnumerable<TopicNode> selectList )
		{
			// An empty list leaves the current selection untouched. Otherwise the selection is
			// replaced, not extended.
			if( selectList.IsEmpty() )
				return;
			ClearSelection();
			selectList.ForEach( selectMe => selectMe.IsSelected = true );
		}

		#endregion

		#region Editing methods

		TopicNodeDragAdvisor _outlineViewDragDropManager;
		IEditableCollectionView _itemsCollectionView;

		public OutlineView()
		{
			InitializeComponent();

			// In viewer mode no command bindings or drag-and-drop advisors are installed.
			if( !Context.Instance.IsViewer )
			{
				OutlineViewCommandBindings.AddCommandBindings( this, this );

				_outlineViewDragDropManager = new TopicNodeDragAdvisor();
				MineTro.Wpf.DragAndDrop.DragDropManager.SetDragSourceAdvisor(_outlineTreeView, _outlineViewDragDropManager);
				MineTro.Wpf.DragAndDrop.DragDropManager.SetDropTargetAdvisor(_outlineTreeView, _outlineViewDragDropManager);
			}

			this.PreviewMouseLeftButtonDown += OutlineView_PreviewMouseLeftButtonDown;
			this.MouseUp += OnOutlineViewMouseUp;
			// Handled as routed events, so expand and collapse of every row in the tree reach
			// these handlers.
			this.AddHandler( TreeViewItemMultiSelect.ExpandedEvent, new RoutedEventHandler( treeViewItem_Expanded ) );
			this.AddHandler( TreeViewItemMultiSelect.CollapsedEvent, new RoutedEventHandler( treeViewItem_Collapsed ) );
			this.Loaded += delegate
			{
				if( this.reload )
				{
					this.LoadTopicNode( this.Root );
					this.reload = false;
				}
			};
		}

		/// <summary>
		/// Releasing over an unselected node makes it the only selection and the anchor. Releasing
		/// over a selected node is left to OnTreeViewItemPreviewMouseLeftButtonUp.
		/// </summary>
		void OnOutlineViewMouseUp( object sender, MouseButtonEventArgs e )
		{
			var targetNode = TargetNodeFromUI( e.OriginalSource as UIElement );
			if( targetNode == null || targetNode.IsSelected )
				return;
			ClearSelection();
			targetNode.IsSelected = true;
			lastSelectedNode = targetNode;
		}

		void treeViewItem_Expanded( object sender, RoutedEventArgs e )
		{
			var item = e.OriginalSource as TreeViewItemMultiSelect;

			if( item == null )
				return;

			// Containers without a header do not load anything themselves. If their parent row's
			// containers are not generated yet, CheckForLazyLoad waits for generation to finish.
			if( item.HasHeader == false )
			{
				var treeViewItem = ItemsControl.ItemsControlFromItemContainer( item ) as TreeViewItemMultiSelect;

				if( treeViewItem != null && treeViewItem.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated )
				{
					treeViewItem.ItemContainerGenerator.StatusChanged += CheckForLazyLoad;
				}
				return;
			}

			// Children are bound on first expansion only. Rows deeper than the limit show a
			// message instead, and their children stay unbound.
			if( item.ItemsSource == null )
			{
				var topicNode = item.Header as TopicNode;
				if( topicNode != null )
				{
					if( IsMaximumNodeDepth( topicNode ) )
					{
						MessageBox.Show( "base:OutlineViewPresenter.TrimmedNodeMessageBoxText".Localize() );
						return;
					}
					item.ItemsSource = topicNode.SubTopics;
				}
			}

			// Finds the decorator in this row's template and plays the show animation on it.
			SizeRatioDecorator ratio = item.Template.FindName( "RatioDecorator", item ) as SizeRatioDecorator;
			if( ratio != null )
			{
				Storyboard.SetTargetName( ratio, "RatioDecorator" );
				showSubItemsStoryboard.Begin( ratio );
			}
		}

		/// <summary>
		/// One-shot handler that unsubscribes on the first status change. If that change is not
		/// ContainersGenerated, nothing happens and it is not attached again. Otherwise every child
		/// row of the parent without an ItemsSource gets its node's SubTopics, unless the parent is
		/// past the depth limit.
		/// </summary>
		void CheckForLazyLoad( object sender, EventArgs e )
		{

			var generator = sender as ItemContainerGenerator;

			if( generator != null )
			{
				generator.StatusChanged -= CheckForLazyLoad;
				if( generator.Status == GeneratorStatus.ContainersGenerated )
				{
					var firstTvItem = generator.ContainerFromIndex( 0 ) as TreeViewItemMultiSelect;
					if( firstTvItem != null )
					{
						var parent = ItemsControl.ItemsControlFromItemContainer( firstTvItem ) as TreeViewItemMultiSelect;
						if( parent != null )
						{
							var topicNode = parent.Header as TopicNode;
							if( topicNode != null && IsMaximumNodeDepth( topicNode ) )
							{
								return;
							}

							//force all TViMS children to NOT lazy load and show their controls
							foreach( var nodvObj in parent.Items )
							{
								var nodeTreeView = parent.ItemContainerGenerator.ContainerFromItem( nodvObj ) as TreeViewItemMultiSelect;
								if( nodeTreeView != null && nodeTreeView.ItemsSource == null )
									nodeTreeView.ItemsSource = ( nodvObj as TopicNode ).SubTopics;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Strictly greater than 40, so a node at level 40 still expands and level 41 is the first
		/// that is refused.
		/// </summary>
		bool IsMaximumNodeDepth( TopicNode node )
		{
			return node.Level > 40;
		}

		/// <summary>
		/// Only animates. The children's ItemsSource stays bound, so expanding again does not
		/// rebind.
		/// </summary>
		void treeViewItem_Collapsed( object sender, RoutedEventArgs e )
		{
			var item = e.OriginalSource as TreeViewItemMultiSelect;

			if( item == null )
				return;

			SizeRatioDecorator ratio = item.Template.FindName( "RatioDecorator", item ) as SizeRatioDecorator;
			if( ratio != null )
			{
				Storyboard.SetTargetName( ratio, "RatioDecorator" );
				hideSubItemsStoryboard.Begin( ratio );
			}
		}

		/// <summary>
		/// A null argument does nothing. The drag advisors are removed while the edit is open and
		/// restored by EndEdit or CancelEdit. The node's View.IsEditing is set false before the
		/// outline view object is put into edit.
		/// </summary>
		public void BeginEdit( MineTro.Data.OutlineView outlineView )
		{
			if( outlineView != null )
			{
				MineTro.Wpf.DragAndDrop.DragDropManager.SetDragSourceAdvisor(_outlineTreeView, null);
				MineTro.Wpf.DragAndDrop.DragDropManager.SetDropTargetAdvisor(_outlineTreeView, null);
				outlineView.Node.View.IsEditing = false;
				_itemsCollectionView.EditItem( outlineView );
			}
		}

		public void EndEdit()
		{
			// With no edit open this does nothing, so repeated calls leave the advisors as they
			// are.
			if( _itemsCollectionView.IsEditingItem )
			{
				_itemsCollectionView.CommitEdit();
				MineTro.Wpf.DragAndDrop.DragDropManager.SetDragSourceAdvisor(_outlineTreeView, _outlineViewDragDropManager);
				MineTro.Wpf.DragAndDrop.DragDropManager.SetDropTargetAdvisor(_outlineTreeView, _outlineViewDragDropManager);
			}
		}

		public void CancelEdit()
		{
			if( _itemsCollectionView.IsEditingItem )
			{
				_itemsCollectionView.CancelEdit();
				MineTro.Wpf.DragAndDrop.DragDropManager.SetDragSourceAdvisor(_outlineTreeView, _outlineViewDragDropManager);
				MineTro.Wpf.DragAndDrop.DragDropManager.SetDropTargetAdvisor(_outlineTreeView, _outlineViewDragDropManager);
			}
		}

		/// <summary>
		/// When the model's IsEditing turns false, the open edit is committed through EndEdit.
		/// </summary>
		void OutlineView_IsEditingChanged( object sender, EventArgs e )
		{
			var outlineView = sender as MineTro.Data.OutlineView;
			if( sender != null && !outlineView.IsEditing )
				EndEdit();
		}

		#endregion

		#region MouseInput events

		private void _OutlineTreeView_SelectedItemChanged( object sender, RoutedPropertyChangedEventArgs<object> e )
		{
			// Each selection change scrolls the tree's PreviousItem into view, without the
			// adjacent rows.
			BringContentIntoView( _outlineTreeView.PreviousItem, false );
		}

		/// <summary>
		/// Hit-tests the double-click point. Only elements named PART_TextBlockTopic or
		/// PART_NoteTopicIcon on a node start an edit, and only when no edit is already open.
		/// Marking the event handled stops later handlers from processing it.
		/// </summary>
		private void _outlineTreeView_PreviewMouseDoubleClick( object sender, MouseButtonEventArgs e )
		{
			var hitTestResult = VisualTreeHelper.HitTest( sender as UIElement, e.GetPosition( sender as UIElement ) );
			if( hitTestResult != null )
			{
				var frameworkElement = hitTestResult.VisualHit as FrameworkElement;
				if( frameworkElement != null )
				{
					var ui = (frameworkElement).Name;
					var node = TargetNodeFromUI(e.OriginalSource as UIElement);
					if( node != null && ( ui == "PART_TextBlockTopic" || ui == "PART_NoteTopicIcon" ) )
					{
						if( _itemsCollectionView.IsEditingItem )
							return;
						node.IsSelected = true;
						BeginEdit( node.OutlineView );
						e.Handled = true;
					}
				}
			}
		}

		private void _outlineTreeView_PreviewMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
		{
			// Clicks on content elements such as text runs are ignored here.
			if( e.OriginalSource is FrameworkContentElement )
				return;

			var hitTestResult = VisualTreeHelper.HitTest( sender as UIElement, e.GetPosition( sender as UIElement ) );
			if( hitTestResult != null )
			{
				var frameworkElement = hitTestResult.VisualHit as FrameworkElement;
				if( frameworkElement != null )
				{
					var node = TargetNodeFromUI( e.OriginalSource as UIElement );
					// Releasing anywhere except on a node whose outline view is editing commits
					// the open edit.
					if( node == null || !node.OutlineView.IsEditing )
						EndEdit();
				}
			}
		}

		/// <summary>
		/// A press on an already selected node defers the selection change to release, so dragging
		/// a multi-selection keeps it intact. A press on an unselected node selects at once. In
		/// both cases the event is handled only while Ctrl or Shift is held.
		/// </summary>
		void OutlineView_PreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			var node = TargetNodeFromUI(e.OriginalSource as UIElement);
			if( node == null )
				return;

			bool selectedNode = node.IsSelected;

			if( selectedNode )
			{
				this.mouseDownPosition = e.GetPosition( this );
				this.PreviewMouseLeftButtonUp += OnTreeViewItemPreviewMouseLeftButtonUp;
				e.Handled = IsControlKeyPressed || IsShiftKeyPressed;
				return;
			}

			// Without keyboard focus inside, the anchor is rebuilt from the last selected node in
			// tree order, or from the clicked node when nothing is selected.
			if( !this.IsKeyboardFocusWithin )
			{
				lastSelectedNode = Selection.IsEmpty() ? node : Selection.Last();
			}

			this.HandleMultipleSelection( node, e );

			e.Handled = IsControlKeyPressed || IsShiftKeyPressed;
		}

		/// <summary>
		/// Selects all visible nodes between the last selected node and the given node.
		/// </summary>
		/// <param name="node">The Node</param>
		private void SelectNodesUpToLastSelected( TopicNode node )
		{
			// Walks visible rows from node up to the anchor, and failing that down to it, then
			// selects the collected rows. Example with visible rows A, B, C, D, anchor B and a
			// click on D: the upward walk collects D, C, B and, reversed, selects B, C, D. If the
			// anchor is unreachable, for instance hidden in a collapsed branch, only node stays
			// selected and becomes the anchor.
			if( !this.lastSelectedNode.IsSelected )
				this.lastSelectedNode.IsSelected = true;

			System.Collections.Generic.List<TopicNode> reverser = new System.Collections.Generic.List<TopicNode>();
			TopicNode parser = node;
			while( null != parser )
			{
				reverser.Add( parser );
				//check whether previously selected node has been found during parse up
				if( parser == this.lastSelectedNode )
				{
					//full selection done: clear, reselect from top to bottow
					this.ClearSelection();
					reverser.Reverse();
					foreach( TopicNode node2 in reverser )
					{
						node2.IsSelected = true;
					}
					return;
				}
				parser = NextVisibleUp( parser );
			}
			//no linkage found upwards: parse downwards
			reverser.Clear();
			parser = node;
			while( null != parser )
			{
				reverser.Add( parser );
				if( parser == this.lastSelectedNode )
				{
					//if previous node found during downwards parse, complete selection
					this.ClearSelection();
					reverser.Reverse();
					foreach( TopicNode node2 in reverser )
					{
						node2.IsSelected = true;
					}
					return;
				}
				parser = NextVisibleDown( parser );
			}
			// NoPass: reset old sel and make sel again
			this.ClearSelection();
			this.lastSelectedNode = node;
			node.IsSelected = true;
		}

		/// <summary>
		/// Performs the selection in the outline for a mouse click
		/// </summary>
		/// <param name="node">The node</param>
		/// <param name="e">The event</param>
		private void HandleMultipleSelection( TopicNode node, MouseButtonEventArgs e )
		{
			// A Ctrl click toggles the node, makes it the anchor and focuses the row holding the
			// clicked element. A Shift click needs an anchor to extend from. Otherwise the click
			// replaces the selection and sets the anchor.
			if( IsControlKeyPressed ) //node is added/removed from selection
			{
				node.IsSelected = !node.IsSelected;
				this.lastSelectedNode = node;
				FindTreeViewItem( e.OriginalSource as DependencyObject ).Focus();
				return;
			}
			if( IsShiftKeyPressed && this.lastSelectedNode != null ) //node is added together with all nodes between previous node and present node
			{
				this.SelectNodesUpToLastSelected( node );
				return;
			}
			//old sel is reset and node is new selection
			this.ClearSelection();
			node.IsSelected = true;
			this.lastSelectedNode = node;
		}

		/// <summary>
		/// Runs once per press on a selected node because it unsubscribes first. Movement beyond
		/// the system drag distance on either axis counts as a drag and changes nothing. A shorter
		/// movement applies the click selection at release.
		/// </summary>
		void OnTreeViewItemPreviewMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
		{
			this.PreviewMouseLeftButtonUp -= OnTreeViewItemPreviewMouseLeftButtonUp;

			Point position = Mouse.GetPosition( this );

			if( ( Math.Abs( position.X - this.mouseDownPosition.X ) > SystemParameters.MinimumHorizontalDragDistance ) ||
				( Math.Abs( position.Y - this.mouseDownPosition.Y ) > SystemParameters.MinimumVerticalDragDistance ) )
				return;

			TopicNode node = TargetNodeFromUI(e.OriginalSource as UIElement);

			if( node == null )
				return;

			this.HandleMultipleSelection( node, e );
		}

		/// <summary>
		/// Insert without Shift commits any edit and refocuses the tree. F2 edits only when exactly
		/// one node is selected. Escape cancels. Other keys go to arrow handling unless Ctrl is
		/// held or an edit is open.
		/// </summary>
		private void _outlineTreeView_PreviewKeyDown( object sender, KeyEventArgs e )
		{
			switch( e.Key )
			{
				case Key.Insert:
					if( IsShiftKeyPressed )
						break;
					if( _itemsCollectionView.IsEditingItem )
						EndEdit();
					_outlineTreeView.Focus();
					break;
				case Key.F2:
					if( !_itemsCollectionView.IsEditingItem && Selection.Count == 1 )
					{
						this.BeginEdit( Selection.Last().OutlineView );
						e.Handled = true;
					}
					break;
				case Key.Escape:
					CancelEdit();
					break;

				default:
					if( !IsControlKeyPressed && !_itemsCollectionView.IsEditingItem )
						HandleMultiSelectionKeyboard( e );
					break;
			}
			// Ctrl shortcuts left unhandled outside editing are matched against this control's
			// InputBindings.
			if( !e.Handled && IsControlKeyPressed && !_itemsCollectionView.IsEditingItem )
				OnOutlineViewPreviewKeyDown( sender as UIElement, e );
		}


		/// <summary>
		/// Keeps the anchor on a node that becomes the only selected one, including selections set
		/// from code.
		/// </summary>
		void topicNode_PreviewIsSelectedChanged( object sender, EventArgs e )
		{
			var node = sender as TopicNode;

			if( node != null && node.IsSelected && Selection.Count == 1 )
				lastSelectedNode = node;
		}

		#endregion MouseInput events

		/// <summary>
		/// Masks the modifier state so other modifiers held at the same time do not change the
		/// result.
		/// </summary>
		static bool IsControlKeyPressed { get { return ( Keyboard.Modifiers & ModifierKeys.Control ) == ModifierKeys.Control; } }
		static bool IsShiftKeyPressed { get { return ( Keyboard.Modifiers & ModifierKeys.Shift ) == ModifierKeys.Shift; } }

		#region Arrow Keys

		void HandleMultiSelectionKeyboard( KeyEventArgs e )
		{
			// Keys other than the four arrows stay unhandled and reach the tree normally.
			if( !e.Key.IsEqualToAny( new[] { Key.Left, Key.Right, Key.Up, Key.Down } ) )
				return;
			TopicNode currentNode = TargetNodeFromUI(e.OriginalSource as UIElement);
			// Arrows are marked handled before the node lookup, so they are consumed even when no
			// node is under focus.
			e.Handled = true;
			if( currentNode == null )
				return;
			switch( e.Key )
			{
				case Key.Up:
					HandleArrowKey( currentNode, NextVisibleUp( currentNode ) );
					break;

				case Key.Down:
					HandleArrowKey( currentNode, NextVisibleDown( currentNode ) );
					break;

				case Key.Left:
					// Collapses an expanded node with children. Otherwise it moves to the row
					// above, which is the parent for a first child. On the root it does nothing.
					if( currentNode.SubTopics.Count > 0 && currentNode.OutlineView.IsExpanded )
					{
						currentNode.OutlineView.IsExpanded = false;
					}
					else if( currentNode.ParentTopicNode != null )
					{
						HandleArrowKey( currentNode, NextVisibleUp( currentNode ) );
					}
					return;

				case Key.Right:
					// Expands a collapsed node with children, or moves into its first child if it
					// is already expanded. On a leaf it does nothing.
					if( currentNode.SubTopics.Count > 0 )
					{
						if( currentNode.OutlineView.IsExpanded )
						{
							HandleArrowKey( currentNode, NextVisibleDown( currentNode ) );
							return;
						}
						currentNode.OutlineView.IsExpanded = true;
					}
					break;

				default:
					return;
			}
		}

		void HandleArrowKey( TopicNode origin, TopicNode target )
		{
			// A null target means the top or bottom row has been reached.
			if( target == null )
				return;

			if( IsShiftKeyPressed ) // a special case that expands the selection
			{
				// Starting a Shift move from the anchor resets the selection to just the anchor
				// and the target.
				if( lastSelectedNode == origin )
				{
					lastSelectedNode.IsSelected = true;
					this.ClearSelection();
					origin.IsSelected = true;
					target.IsSelected = true;
					lastSelectedNode = origin;
				}

				else if( target.IsSelected )
				{
					origin.IsSelected = false;
					target.IsSelected = false;
					var itvms = _outlineTreeView.SelectedTreeViewItems.Last();
					itvms.Focus();
					itvms.IsSelected = true;
				}

				else
				{
					target.IsSelected = true;
				}
			}
			else //the normal behavior
			{
				this.ClearSelection();
				target.IsSelected = true;
				lastSelectedNode = target;
			}
		}

		/// <summary>
		/// Row above: the deepest visible descendant of the previous sibling, or the parent for a
		/// first child, or null for the root. Example: P has children A (expanded, with A1 and A2)
		/// and B; up from B gives A2.
		/// </summary>
		TopicNode NextVisibleUp( TopicNode currentNode ) // NextVisibleUp()
		{
			var myParent = currentNode.ParentTopicNode;
			if( myParent != null )
			{
				var mySiblingIndex = myParent.SubTopics.IndexOf( currentNode );
				if( mySiblingIndex > 0 )
				{
					return ChildestVisibleNode( myParent.SubTopics[mySiblingIndex - 1] );
				}
				return myParent;
			}
			return null;
		}

		/// <summary>
		/// Row below: the first child when expanded with children, otherwise the next sibling of
		/// this node or of its nearest ancestor that has one.
		/// </summary>
		TopicNode NextVisibleDown( TopicNode currentNode ) // NextVisibleDown()
		{
			if( currentNode.SubTopics.Count > 0 && currentNode.OutlineView.IsExpanded )
				return currentNode.SubTopics.First();

			return NextSiblingDown( currentNode );
		}

		/// <summary>
		/// Recursive climb. For the last child of P it returns P's next sibling, and it returns
		/// null when the node and all its ancestors are last children.
		/// </summary>
		TopicNode NextSiblingDown( TopicNode currentNode )
		{
			var myParent = currentNode.ParentTopicNode;
			if( myParent != null )
			{
				var mySiblingIndex = myParent.SubTopics.IndexOf( currentNode );
				if( mySiblingIndex < myParent.SubTopics.Count - 1 )
				{
					return myParent.SubTopics[mySiblingIndex + 1];
				}
				return NextSiblingDown( myParent );
			}
			return null;
		}

		/// <summary>
		/// Follows last children while each node is expanded and has children, giving the bottom
		/// visible row of that subtree.
		/// </summary>
		TopicNode ChildestVisibleNode( TopicNode currentNode )
		{
			if( currentNode.SubTopics.Count > 0 && currentNode.OutlineView.IsExpanded )
				return ChildestVisibleNode( currentNode.SubTopics.Last() );
			return currentNode;
		}

		/// <summary>
		/// Executes, with a null parameter, the first binding whose gesture matches and whose
		/// command can run, then marks the key handled.
		/// </summary>
		void OnOutlineViewPreviewKeyDown( UIElement sender, KeyEventArgs e )
		{
			var inputEvents = e as InputEventArgs;
			foreach( var binding in InputBindings )
			{
				var input = binding as InputBinding;
				if( null != inputEvents && input.Gesture.Matches( sender, inputEvents ) && input.Command.CanExecute( null ) )
				{
					input.Command.Execute( null );
					e.Handled = true;
					return;
				}
			}
		}
		#endregion

		#region Helper Methods

		/// <summary>
		/// Walks up the visual tree. It returns null for null input or when no TreeViewItem
		/// encloses the element.
		/// </summary>
		public static TreeViewItem FindTreeViewItem( DependencyObject obj )
		{
			while( obj != null && !( obj is TreeViewItem ) )
				obj = VisualTreeHelper.GetParent( obj );
			return obj as TreeViewItem;
		}

		/// <summary>
		/// Depth-first pre-order search: each child is tested, then its subtree, before the next
		/// sibling, and the first match is returned.
		/// </summary>
		static T GetChildOfType<T>( DependencyObject obj ) where T : DependencyObject
		{
			for( int i = 0; obj != null && i < VisualTreeHelper.GetChildrenCount( obj ); i++ )
			{
				var child = VisualTreeHelper.GetChild( obj, i );
				var found = child as T ?? GetChildOfType<T>( child );
				if( found != null )
					return found;
			}
			return null;
		}

		/// <summary>
		/// Find our manager model from the selection UI in OutlineView.
		/// This method depends on TreeViewItem.Header containing our model.
		/// </summary>
		public static TopicNode TargetNodeFromUI( UIElement ui )
		{
			// Returns null when ui is null or lies outside any row.
			var treeViewItem = FindTreeViewItem( ui );
			return treeViewItem == null ? null : treeViewItem.Header as TopicNode;
		}

		#endregion

		/// <summary>
		/// Finds the first ContentPresenter in the row, looks up the InformativeText grid in its
		/// template, and brings it into view. With showAdjacent and a height of 20, the rectangle
		/// starts at -30 and is 80 tall, reaching 50 below the row.
		/// </summary>
		public static void BringContentIntoView( TreeViewItem treeviewItem, bool showAdjacent )
		{
            if (treeviewItem == null)
                return;

			var cp = GetChildOfType<ContentPresenter>( treeviewItem );
			if( cp != null )
			{
				var template = cp.ContentTemplate;
				if( template == null ) return;

				var labelText = template.FindName( "InformativeText", cp ) as Grid;
				if( labelText != null )
				{
					Rect bounds = new Rect( labelText.RenderSize );
					if( showAdjacent )
					{
						bounds.Y -= bounds.Height * 1.5; //this will cause the next node to be visible...
						bounds.Height *= 4; //...and the next node after that.
					}
					labelText.BringIntoView( bounds );
				}
			}
		}

		/// <summary>
		/// Width NaN means auto-sized. Setting 1 and then NaN again makes the header recompute
		/// those widths from the current content. Fixed widths are left alone, and nothing happens
		/// before the header has loaded.
		/// </summary>
		private void UpdateColumnWidthHack()
		{
			if( _HeadPresenter != null )
			{
				foreach( var col in _HeadPresenter.Columns )
				{
					if( double.IsNaN( col.Width ) )
					{
						col.Width = 1.0;
						col.Width = double.NaN;
					}
				}
			}
		}
		/// <summary>
		/// Captures the header presenter that UpdateColumnWidthHack works on.
		/// </summary>
		private void _outlineTreeListHeader_Loaded( object sender, RoutedEventArgs e )
		{
			_HeadPresenter = sender as GridViewHeaderRowPresenter;
		}

		private void ListViewItemBorder_SizeChanged( object sender, SizeChangedEventArgs e )
		{
			// Only width changes on loaded elements trigger the refresh.
			if( e.WidthChanged && ( sender as FrameworkElement ).IsLoaded )
			{
				UpdateColumnWidthHack();
			}
		}

		private void _treeListScrollViewer_Loaded( object sender, RoutedEventArgs e )
		{
			// Captures the scroll viewer that TextBox_KeyUp scrolls.
			_treeListScrollViewer = sender as ScrollViewer;
		}

		/// <summary>
		/// Hooks the decorator's IsVisibleChanged so the refresh runs once the collapse animation
		/// finally hides the content. Removing the handler before adding it keeps repeated
		/// collapses from stacking duplicates.
		/// </summary>
		private void firstTreeViewItem_Collapsed( object sender, RoutedEventArgs e )
		{
			var item = e.OriginalSource as TreeViewItem;
			if( item == null )
				return;

			var ratio = item.Template.FindName( "RatioDecorator", item ) as UIElement;
			if( ratio != null )
			{
				ratio.IsVisibleChanged -= ratio_IsVisibleChanged;
				ratio.IsVisibleChanged += ratio_IsVisibleChanged;
			}
		}

		private void ratio_IsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			UpdateColumnWidthHack();
		}

		private void firstTreeViewItem_Expanded( object sender, RoutedEventArgs e )
		{
			// Deferred at Background priority so the refresh runs after the newly shown rows have
			// been laid out. The add and remove handlers below defer the same way.
			Dispatcher.BeginInvoke( new Action( delegate() { UpdateColumnWidthHack(); } ), DispatcherPriority.Background );
		}

		private void TopicNodeRemoved( object sender, TopicNodeRemovedEventArgs e )
		{
			Dispatcher.BeginInvoke( new Action( delegate() { UpdateColumnWidthHack(); } ), DispatcherPriority.Background );
		}

		private void TopicNodeAdded( object sender, MineTro.Utils.GenericEventArgs<TopicNode> e )
		{
			Dispatcher.BeginInvoke( new Action( delegate() { UpdateColumnWidthHack(); } ), DispatcherPriority.Background );
		}

		#region EditTextHack
		/// <summary>
		/// Keeps the caret horizontally visible while typing. Its position is translated into
		/// scroll viewer coordinates. A caret at 530 in a 500-wide viewport scrolls right by 30. A
		/// caret at 1 or less scrolls by X - 5, so at 0 it scrolls left by 5.
		/// </summary>
		private void TextBox_KeyUp( object sender, KeyEventArgs e )
		{
			var textBox = sender as TextBox;
			if( textBox != null )
			{
				Rect caretLoc = textBox.GetRectFromCharacterIndex( textBox.CaretIndex );
				Point leftPos = textBox.TranslatePoint( caretLoc.Location, _treeListScrollViewer );

				if( leftPos.X > _treeListScrollViewer.ViewportWidth ) //we went right past the right edge of the view port
				{
					var offset = new Vector( leftPos.X - _treeListScrollViewer.ViewportWidth, 0 );
					_treeListScrollViewer.ScrollBy( offset );
				}
				else if( leftPos.X <= 1 ) // we are hard up against the left side of the view port we need to shift a couple 
				{
					var offset = new Vector( leftPos.X - 5, 0 );
					_treeListScrollViewer.ScrollBy( offset );
				}
			}
		}
		#endregion

	}
}
