using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;
using System;
using MineTro.Utils;

namespace MineTro.Data
{
	/// <summary>
	/// Provides a view of a <see cref="Data.TopicNode"/> that can be displayed in an outline
	/// </summary>
    public class OutlineView : AttachedBaseObject, IEditableObject
	{
        public OutlineView(TopicNode parent, XmlBackedDictionary store) : base(parent, store)
        {}

        public TopicNode Node
        {
            get { return UndoParent as TopicNode; }
        }

        protected override void OnParentChanged(object oldParent, object newParent)
        {
            base.OnParentChanged(oldParent, newParent);

            UnregisterNodeEvents(oldParent as TopicNode);
            RegisterNodeEvents(newParent as TopicNode);

            OnPropertyChanged("HasChild");
        }

        /// <summary>
        /// Begins tracking the new parent node so that changes to its subtopics update
        /// the HasChild property and the subtopic indices
        /// </summary>
        private void RegisterNodeEvents(TopicNode node)
        {
            if (node == null)
                return;

            node.SubTopicsListChanged += OnSubTopicsListChanged;
            node.SubTopicsItemAdded += OnSubTopicsItemAdded;
        }

        /// <summary>
        /// Stops tracking the old parent node so that the SubTopicsListChanged event won't fire when its no longer
        /// applicable for it to do so
        /// </summary>
        private void UnregisterNodeEvents(TopicNode node)
        {
            if (node == null)
                return;

            node.SubTopicsListChanged -= OnSubTopicsListChanged;
            node.SubTopicsItemAdded -= OnSubTopicsItemAdded;
        }

        private void OnSubTopicsItemAdded(object sender, GenericEventArgs<TopicNode> e)
        {
            var parent = e.Value.ParentTopicNode;

            if (parent != null)
            {
                for (var i = 0; i < e.Value.ParentTopicNode.SubTopics.Count; i++)
                {
                    e.Value.ParentTopicNode.SubTopics[i].OutlineView.NodeIndex = i;
                }
            }
        }

        private void OnSubTopicsListChanged(object sender, EventArgs e)
        {
            if (sender != Node)
                return;

            OnPropertyChanged("HasChild");
            IsChildVisible = HasChild && IsExpanded;

			if (!HasChild)
				return;

	        foreach (TopicNode topicNode in Node.SubTopics)
		        topicNode.OutlineView.NodeIndex = Node.SubTopics.IndexOf(topicNode);
        }

		private new void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
		}

		private int _nodeIndex = -1;
	    public int NodeIndex
	    {
		    get { return _nodeIndex; }
		    set
		    {
			    if (value != _nodeIndex) 
			    {
				    _nodeIndex = value;
					OnPropertyChanged("NodeIndex");
			    }
		    }
	    }

	    private bool _isEditing;
		/// <summary>
		/// Indicates whether this view is currently in edit mode
		/// </summary>
		public bool IsEditing
		{
			get { return _isEditing; }
			set
			{
				if (_isEditing != value)
				{
					_isEditing = value;
					OnPropertyChanged();
					OnIsEditingChanged(this);
				}
			}
		}

		/// <summary>
		/// Occurs when the IsEditing property has changed
		/// </summary>
		public event EventHandler IsEditingChanged;

		/// <summary>
		/// Raises the IsEditingChanged event
		/// </summary>
		protected virtual void OnIsEditingChanged(object sender)
		{
			Node.ParentTopicNode?.OutlineView?.OnIsEditingChanged(sender);
			IsEditingChanged?.Invoke(sender, EventArgs.Empty);
		}

		private bool _isExpanded;
		/// <summary>
		/// Indicates whether this outline node is currently expanded
		/// </summary>
		public bool IsExpanded
		{
			get { return _isExpanded; }
			set
			{
				if (value != _isExpanded) 
				{
					_isExpanded = value;
					OnPropertyChanged();
					IsChildVisible = HasChild && IsExpanded;
				}
			}
		}

		/// <summary>
		/// Recursively expands this node and all its children
		/// </summary>
		public void ExpandCompletely()
		{
			if (Node.SubTopics.Count == 0)
				return;

			IsExpanded = true;

			foreach (var node in Node.SubTopics)
				node.OutlineView.ExpandCompletely();
		}

		/// <summary>
		/// Recursively collapses this node and all its children
		/// </summary>
		public void CollapseCompletely()
		{
			if (Node.SubTopics.Count == 0)
				return;

			IsExpanded = false;

			foreach (var node in Node.SubTopics)
				node.OutlineView.CollapseCompletely();
		}

		#region IEditableObject Members

		/// <summary>
		/// Begin an edit transaction on a node
		/// </summary>
		public void BeginEdit()
		{
			IsEditing = true;
		}

		/// <summary>
		/// Cancel the edit transaction on a node
		/// </summary>
		public void CancelEdit()
		{
			IsEditing = false;
		}

		/// <summary>
		/// End the edit transaction on a node
		/// </summary>
		public void EndEdit()
		{
			IsEditing = false;
		}

		#endregion

	    private bool _isPreviewing;
	    public bool IsPreviewing
	    {
		    get { return _isPreviewing; }
		    set
		    {
			    if (value != _isPreviewing)
			    {
				    _isPreviewing = value;
				    OnPropertyChanged();
					IsHitTestVisible = !IsPreviewing;
			    }
		    }
	    }

		private bool _isDropParent;
		public bool IsDropParent
		{
			get { return _isDropParent; }
			set
			{
				if (value != _isDropParent)
				{
					_isDropParent = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Indicates whether this node is the last child of its parent
		/// </summary>
		public bool IsLastChild
		{
			get
			{
				var theParent = Node.ParentTopicNode;

				if (theParent != null)
					return theParent.SubTopics.IndexOf(Node) == theParent.SubTopics.Count - 1;

				return false;
			}
		}

		/// <summary>
		/// Indicates whether this node has at least one child
		/// </summary>
		public bool HasChild => !Node.SubTopics.Where(a => a.CanAddNote).IsEmpty();

	    private bool _isChildVisible;
		/// <summary>
		/// Indicates if this node's child outline is visible or not
		/// </summary>
		public bool IsChildVisible
		{
			get { return _isChildVisible; }
			set
			{
				if (value != _isChildVisible) 
				{
					_isChildVisible = value;
					OnPropertyChanged();
				}
			}
		}

	    private bool _isHitTestVisible = true;
		public bool IsHitTestVisible
		{
			get { return _isHitTestVisible; }
			set
			{
				if (value != _isHitTestVisible)
				{
					_isHitTestVisible = value;
					OnPropertyChanged();
				}
			}
		}
	}
}
