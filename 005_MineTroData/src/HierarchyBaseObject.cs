/*
 * Gives objects in a parent-linked tree a way to pass topic-node notifications and vetoes up to
 * their ancestors. Each On... method raises this object's own public event, then calls the same
 * method on the Parent while the Parent is a HierarchyBaseObject, so one notification reaches the
 * whole ancestor chain. The added, removed and changed paths also raise private events that are
 * exposed only through the explicit IBaseObject events. The Can.../...ing queries ask each level
 * in turn and stop at the first one whose handler sets Cancel. The undo members adapt the
 * UndoManager's groups and actions to the IUndoGroup and IUndoSource shapes.
 */
using System;
using System.Xml.Linq;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using MineTro.Utils;

namespace MineTro.Data
{
    public abstract class HierarchyBaseObject : BaseObject, IBaseObject, IAttachedPropertyStore, MineTro.Extensibility.ObjectModel.IUndoSource
    {
        /// <summary>
        /// Climbs Parent links starting from this object, so a Document returns itself. If the
        /// chain ends before reaching a Document, the result is null.
        /// </summary>
        public Document Document
        {
            get
            {
                BaseObject parentObj = this;

                while (parentObj != null && !(parentObj is Document))
                {
                    parentObj = parentObj.Parent;
                }

                return parentObj as Document;
            }
        }

        #region constructors
        protected HierarchyBaseObject(string name)
            : base(name)
        {
        }

        protected HierarchyBaseObject(XElement node)
            : base(node)
        {
        }
        #endregion

        #region Events
        #region TopicNodeAdded
        public event EventHandler<GenericEventArgs<TopicNode>> TopicNodeAdded;

        /// <summary>
        /// Order matters here. Every level's public event fires first, climbing to the top of the
        /// chain. The private IBaseObject events then fire on the way back down, topmost ancestor
        /// first and this object last.
        /// </summary>
        protected virtual void OnTopicNodeAdded(object sender, GenericEventArgs<TopicNode> e)
        {
            if (TopicNodeAdded != null)
            {
                TopicNodeAdded(sender, e);
            }

            if (Parent is HierarchyBaseObject)
            {
                (Parent as HierarchyBaseObject).OnTopicNodeAdded(sender, e);
            }

            // The private event is given this as its sender rather than the original sender, and
            // it carries only the node (e.Value), not the whole args object.
            RaiseBaseObjectTopicNodeAdded(this, e.Value);
        }
        #endregion

        #region TopicNodeRemoved
        public event EventHandler<TopicNodeRemovedEventArgs> TopicNodeRemoved;

        protected virtual void OnTopicNodeRemoved(object sender, TopicNodeRemovedEventArgs e)
        {
            if (TopicNodeRemoved != null)
            {
                TopicNodeRemoved(sender, e);
            }

            if (Parent is HierarchyBaseObject)
            {
                (Parent as HierarchyBaseObject).OnTopicNodeRemoved(sender, e);
            }

            RaiseBaseObjectTopicNodeRemoved(this, e.Topic, e.Parent);
        }
        #endregion

        #region TopicChanged
        public event EventHandler TopicChanged;

        protected virtual void OnTopicChanged(object sender, EventArgs e)
        {
            if (TopicChanged != null)
            {
                TopicChanged(sender, e);
            }

            if (Parent is HierarchyBaseObject)
            {
                (Parent as HierarchyBaseObject).OnTopicChanged(sender, e);
            }

            // Unlike the added and removed paths, this passes the original sender on. The node is
            // sender cast to ITopicNode, which is null when the sender is not an ITopicNode.
            RaiseBaseObjectTopicChanged(sender, sender as ITopicNode);
        }
        #endregion

        #region PreviewIsSelectedChanged
        public event EventHandler PreviewIsSelectedChanged;

        /// <summary>
        /// Only bubbles the public event up the chain. It has no IBaseObject counterpart.
        /// </summary>
        protected virtual void OnPreviewIsSelectedChanged(object sender, EventArgs e)
        {
            if (PreviewIsSelectedChanged != null)
            {
                PreviewIsSelectedChanged(sender, e);
            }

            // notify parents
            if (Parent is HierarchyBaseObject)
                ((HierarchyBaseObject)Parent).OnPreviewIsSelectedChanged(sender, e);
        }
        #endregion

        #region resend messages from document object
        /// <summary>
        /// These private events back the explicit IBaseObject events. Subscribers reached through
        /// the interface are therefore kept apart from subscribers to the public events of the same
        /// name.
        /// </summary>
        private event EventHandler<TopicNodeEventArgs> BaseObjectTopicNodeAdded;

        private void RaiseBaseObjectTopicNodeAdded(object sender, ITopicNode node)
        {
            BaseObjectTopicNodeAdded.RaiseEvent(sender, new TopicNodeEventArgs(node));
        }

        event EventHandler<TopicNodeEventArgs> IBaseObject.TopicNodeAdded
        {
            add { BaseObjectTopicNodeAdded += value; }
            remove { BaseObjectTopicNodeAdded -= value; }
        }

        private event EventHandler<MineTro.Extensibility.ObjectModel.TopicNodeRemovedEventArgs> BaseObjectTopicNodeRemoved;

        private void RaiseBaseObjectTopicNodeRemoved(object sender, ITopicNode topic, ITopicNode parent)
        {
            BaseObjectTopicNodeRemoved.RaiseEvent(sender, new MineTro.Extensibility.ObjectModel.TopicNodeRemovedEventArgs(topic, parent));
        }

        event EventHandler<MineTro.Extensibility.ObjectModel.TopicNodeRemovedEventArgs> IBaseObject.TopicNodeRemoved
        {
            add { BaseObjectTopicNodeRemoved += value; }
            remove { BaseObjectTopicNodeRemoved -= value; }
        }

        private event EventHandler<TopicNodeEventArgs> BaseObjectTopicChanged;

        private void RaiseBaseObjectTopicChanged(object sender, ITopicNode node)
        {
            BaseObjectTopicChanged.RaiseEvent(sender, new TopicNodeEventArgs(node));
        }

        event EventHandler<TopicNodeEventArgs> IBaseObject.TopicChanged
        {
            add { BaseObjectTopicChanged += value; }
            remove { BaseObjectTopicChanged -= value; }
        }

        /// <summary>
        /// Exposes the same result as the Document walk, so it is null when no ancestor is a
        /// Document.
        /// </summary>
        IDocument IBaseObject.Document
        {
            get { return Document; }
        }
        #endregion

        #region LayoutStyleChanged
        public event EventHandler LayoutStyleChanged;

        /// <summary>
        /// This path has no private IBaseObject event. It only raises this object's event and then
        /// the parent's.
        /// </summary>
        internal void RaiseLayoutStyleChanged(object sender, EventArgs e)
        {
            LayoutStyleChanged.RaiseEvent(sender, e);

            if (Parent is HierarchyBaseObject)
            {
                (Parent as HierarchyBaseObject).RaiseLayoutStyleChanged(sender, e);
            }
        }
        #endregion

        #region can add event
        public event EventHandler<CanExcuteTopicNodeEventArgs> CanAddTopicNode;

        /// <summary>
        /// Returns true only when no level in the chain cancels. For example, if this object's
        /// handler leaves Cancel false but the parent's handler sets it, the method returns false
        /// and the grandparent is never asked.
        /// </summary>
        protected bool OnCanAddTopicNode(object sender, ITopicNode node)
        {
            // A fresh args object is made at each level, so one level's Cancel value is never seen
            // by the next.
            var e = new CanExcuteTopicNodeEventArgs(node);
            CanAddTopicNode.RaiseEvent(sender, e);

            if (e.Cancel)
                return false;

            if (Parent is HierarchyBaseObject)
                return (Parent as HierarchyBaseObject).OnCanAddTopicNode(sender, node);

            return true;
        }

        public event EventHandler<CanExcuteTopicNodeEventArgs> TopicNodeAdding;

        /// <summary>
        /// Follows the same veto chain as OnCanAddTopicNode, but uses the TopicNodeAdding event.
        /// </summary>
        protected bool OnTopicNodeAdding(object sender, ITopicNode node)
        {
            var e = new CanExcuteTopicNodeEventArgs(node);
            TopicNodeAdding.RaiseEvent(sender, e);

            if (e.Cancel)
                return false;

            if (Parent is HierarchyBaseObject)
                return (Parent as HierarchyBaseObject).OnTopicNodeAdding(sender, node);

            return true;
        }

        public event EventHandler<CanExcuteTopicNodeEventArgs> CanRemoveTopicNode;

        /// <summary>
        /// Follows the same veto chain as OnCanAddTopicNode, but uses the CanRemoveTopicNode event.
        /// </summary>
        protected bool OnCanRemoveTopicNode(object sender, ITopicNode node)
        {
            var e = new CanExcuteTopicNodeEventArgs(node);
            CanRemoveTopicNode.RaiseEvent(sender, e);

            if (e.Cancel)
                return false;

            if (Parent is HierarchyBaseObject)
                return (Parent as HierarchyBaseObject).OnCanRemoveTopicNode(sender, node);

            return true;
        }

        public event EventHandler<CanExcuteTopicNodeEventArgs> TopicNodeRemoving;

        /// <summary>
        /// Follows the same veto chain as OnCanAddTopicNode, but uses the TopicNodeRemoving event.
        /// </summary>
        protected bool OnTopicNodeRemoving(object sender, ITopicNode node)
        {
            var e = new CanExcuteTopicNodeEventArgs(node);
            TopicNodeRemoving.RaiseEvent(sender, e);

            if (e.Cancel)
                return false;

            if (Parent is HierarchyBaseObject)
                return (Parent as HierarchyBaseObject).OnTopicNodeRemoving(sender, node);

            return true;
        }
        #endregion
        #endregion

        #region undo
        /// <summary>
        /// Adapts an UndoManagerGroup to IUndoGroup. Disposing the wrapper disposes the wrapped
        /// group, so a using block around BeginUndoGroup decides how long the group stays open.
        /// </summary>
        public class UndoGroupWrapper : IUndoGroup
        {
            private UndoManagerGroup _group;
            public UndoGroupWrapper(UndoManagerGroup group)
            {
                Group = group;
            }

            private UndoManagerGroup Group
            {
                get { return _group; }
                set { _group = value; }
            }

            public void Dispose()
            {
                Group.Dispose();
            }
        }

        /// <summary>
        /// Returns null when there is no UndoManager. A C# using statement skips Dispose on a null
        /// resource, so callers can still wrap the result in using.
        /// </summary>
        public IUndoGroup BeginUndoGroup(string name)
        {
            if (UndoManager == null)
                return null;

            return new UndoGroupWrapper(UndoManager.BeginGroup(name));
        }

        /// <summary>
        /// Registers the action with the UndoManager and gives this object as its source.
        /// </summary>
        public void AddUndoAction(Action action)
        {
            UndoManager.Add(this, action);
        }
        #endregion
    }
}
