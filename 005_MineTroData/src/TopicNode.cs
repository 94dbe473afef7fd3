/*
 * One node of a map's tree. Its own store keeps the node id, the id of its topic (TopicId), its type,
 * its sub-topic nodes, its view and, for link lines, the line data. The topic itself lives in the
 * document's topic list and is found again through TopicId. Sub-topics are an undo-aware list: its
 * handlers set parent links, keep the document's topic list in step and raise the hierarchy
 * events, so adding, moving and removing nodes is undone through the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using MineTro.Search;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;

namespace MineTro.Data
{
    /// <summary>
    /// Represents a node of a map: the place of a topic in the tree, with its view.
    /// </summary>
    public class TopicNode : HierarchyBaseObject, ITopicNode
    {
        #region Attached properties

        private static readonly AttachedProperty IdProperty = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(7275), PayloadLoader.LookupString(7284), typeof(string));
        private static readonly AttachedProperty TopicIdProperty = AttachedProperty.RegisterProperty(null, "TopicId", typeof(string));
        private static readonly AttachedProperty TopicNodeTypeProperty = AttachedProperty.RegisterProperty("TopicNodeType", "TopicNodeType", typeof(TopicNodeType), new AttachedPropertyMetadata(TopicNodeType.Topic));
        private static readonly AttachedProperty SubTopicsProperty = AttachedProperty.RegisterProperty(null, "SubTopics", typeof(TopicNode[]));
        private static readonly AttachedProperty ViewProperty = AttachedProperty.RegisterProperty(null, "View", typeof(TopicNodeView));
        private static readonly AttachedProperty LinkLineDataProperty = AttachedProperty.RegisterProperty(null, PayloadLoader.LookupString(6474), typeof(LinkLineData));

        #endregion

        #region Constructors

        public TopicNode()
            : base(PayloadLoader.LookupString(7370))
        {
            Id = Guid.NewGuid().ToString();
        }

        public TopicNode(Topic topic)
            : this()
        {
            Topic = topic;
        }

        public TopicNode(string text)
            : this(new Topic(text))
        {
        }

        internal TopicNode(XElement node)
            : base(node)
        {
            if (string.IsNullOrEmpty(Id))
            {
                Id = Guid.NewGuid().ToString();
            }
        }

        #endregion

        #region Identity and content

        public string Id
        {
            get { return GetValue<string>(IdProperty); }
            internal set { SetValue(IdProperty, value); }
        }

        /// <summary>
        /// The id of the topic this node shows.
        /// </summary>
        internal string TopicId
        {
            get { return GetValue<string>(TopicIdProperty); }
            set { SetValue(TopicIdProperty, value); }
        }

        private Topic _topic;

        public Topic Topic
        {
            get
            {
                if (_topic == null && TopicId != null && Document != null)
                {
                    _topic = Document.GetTopic(TopicId);
                }

                return _topic;
            }
            set
            {
                if (_topic == value)
                {
                    return;
                }

                Topic oldValue = _topic;
                if (oldValue != null && Document != null)
                {
                    Document.RemoveTopic(oldValue);
                }

                _topic = value;
                TopicId = value != null ? value.Id : null;
                if (value != null && Document != null && !Document.ContainsTopic(value))
                {
                    Document.AddTopic(value);
                }

                OnTopicChanged(this, EventArgs.Empty);
            }
        }

        public TopicNodeType TopicNodeType
        {
            get { return GetValue<TopicNodeType>(TopicNodeTypeProperty); }
            set { SetValue(TopicNodeTypeProperty, value); }
        }

        public bool IsCallout
        {
            get { return TopicNodeType == TopicNodeType.Callout; }
        }

        public bool IsFloatingTopic
        {
            get { return TopicNodeType == TopicNodeType.FloatingTopic; }
        }

        public bool IsShape
        {
            get { return TopicNodeType == TopicNodeType.Shape; }
        }

        public bool IsBoundary
        {
            get { return TopicNodeType == TopicNodeType.Boundary; }
        }

        public bool IsLinkLine
        {
            get { return TopicNodeType == TopicNodeType.LinkLine; }
        }

        public bool IsDefaultTopicType
        {
            get { return !IsCallout && !IsFloatingTopic && !IsShape && !IsBoundary && !IsLinkLine; }
        }

        #endregion

        #region View

        private TopicNodeView _view;

        public TopicNodeView View
        {
            get
            {
                if (_view == null)
                {
                    using (UndoManager.DisableRegistrations(this))
                    {
                        var view = GetValue<TopicNodeView>(ViewProperty);
                        if (view == null)
                        {
                            view = CreateAttachedBaseObject(typeof(TopicNodeView), ViewProperty.XmlElementName) as TopicNodeView;
                            SetValue(ViewProperty, view);
                        }
                        else
                        {
                            view.UndoParent = this;
                        }

                        _view = view;
                    }
                }

                return _view;
            }
        }

        private OutlineView _outlineView;

        public OutlineView OutlineView
        {
            get { return _outlineView ?? (_outlineView = new OutlineView(this, new XmlBackedDictionary(this, new XElement("OutlineView")))); }
        }

        public LinkLineData LinkLineData
        {
            get
            {
                if (!IsLinkLine)
                {
                    return null;
                }

                var data = GetValue<LinkLineData>(LinkLineDataProperty);
                if (data == null)
                {
                    using (UndoManager.DisableRegistrations(this))
                    {
                        data = new LinkLineData();
                        data.Parent = this;
                        SetValue(LinkLineDataProperty, data);
                    }
                }

                return data;
            }
        }

        public Theme Theme
        {
            get { return Map != null ? Map.Theme : null; }
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPreviewIsSelectedChanged(this, EventArgs.Empty);
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsParentSelected
        {
            get { return ParentTopicNode != null && ParentTopicNode.IsSelected; }
        }

        /// <summary>
        /// Whether the node is selected only through its selected parent topic.
        /// </summary>
        public bool IsImplicit
        {
            get { return IsParentSelected; }
        }

        /// <summary>
        /// Whether the topic is drawn with a glow, as a search result is.
        /// </summary>
        public bool IsHighlighted { get; set; }

        public bool IsExpanded
        {
            get { return View.IsExpanded; }
            set { View.IsExpanded = value; }
        }

        /// <summary>
        /// A node is hidden when, on its way up, a default-type node sits under a collapsed
        /// parent; callouts, floating topics, shapes and boundaries of a collapsed node stay shown.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                for (TopicNode n = this; n.ParentTopicNode != null; n = n.ParentTopicNode)
                {
                    if (n.IsDefaultTopicType && !n.ParentTopicNode.IsExpanded)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public event EventHandler VisibilityChanged;

        internal void InvokeVisibilityChanged(object sender, EventArgs e)
        {
            VisibilityChanged.RaiseEvent(sender, e);
        }

        public void RemoveCustomLayoutLocation()
        {
            View.ManualLocation = new Point();
        }

        public void ForceArrange()
        {
            foreach (TopicNode node in AllTopicNodes)
            {
                node.RemoveCustomLayoutLocation();
            }

            View.RaiseLayoutInvalidated();
        }

        public static void UpdateOutlineNumbers(TopicNode node)
        {
            foreach (TopicNode n in node.AllTopicNodesIncludingSelf)
            {
                n.OnPropertyChanged("OutlineNumber");
            }
        }

        #endregion

        #region Hierarchy

        public TopicNode ParentTopicNode
        {
            get { return Parent as TopicNode; }
        }

        public Map Map
        {
            get
            {
                BaseObject p = Parent;
                while (p != null && !(p is Map))
                {
                    p = p.Parent;
                }

                return p as Map;
            }
        }

        /// <summary>
        /// The root of the node tree this node belongs to, the node itself when it has no parent
        /// node.
        /// </summary>
        public TopicNode TopLevelParent
        {
            get { return ParentHierarchy.LastOrDefault() ?? this; }
        }

        public IEnumerable<TopicNode> AllShapes
        {
            get { return AllTopicNodesIncludingSelf.Where(n => n.IsShape); }
        }

        public UndoManagerGroup BeginGroup(string name)
        {
            return UndoManager.BeginGroup(this, name);
        }

        /// <summary>
        /// The ancestors of this node, the parent first.
        /// </summary>
        public IEnumerable<TopicNode> ParentHierarchy
        {
            get
            {
                for (TopicNode p = ParentTopicNode; p != null; p = p.ParentTopicNode)
                {
                    yield return p;
                }
            }
        }

        public int Level
        {
            get { return ParentHierarchy.Count(); }
        }

        private NMList<TopicNode> _subTopics;

        public NMList<TopicNode> SubTopics
        {
            get
            {
                if (_subTopics == null)
                {
                    _subTopics = new NMList<TopicNode>(GetValue<TopicNode[]>(SubTopicsProperty), this);
                    foreach (TopicNode node in _subTopics)
                    {
                        node.Parent = this;
                    }

                    _subTopics.ItemAdded += OnSubTopicAdded;
                    _subTopics.ItemRemoved += OnSubTopicRemoved;
                    _subTopics.ListChanged += OnSubTopicsChanged;
                }

                return _subTopics;
            }
        }

        public event EventHandler<GenericEventArgs<TopicNode>> SubTopicsItemAdded;

        public event EventHandler SubTopicsListChanged;

        private void OnSubTopicAdded(object sender, GenericEventArgs<TopicNode> e)
        {
            TopicNode node = e.Value;
            node.Parent = this;
            if (Document != null)
            {
                foreach (Topic topic in node.AllTopicsIncludingSelf.Where(t => !Document.ContainsTopic(t)))
                {
                    Document.AddTopic(topic);
                }
            }

            SubTopicsItemAdded.RaiseEvent(this, e);
            OnTopicNodeAdded(this, e);
        }

        private void OnSubTopicRemoved(object sender, GenericEventArgs<TopicNode> e)
        {
            TopicNode node = e.Value;
            if (Document != null)
            {
                foreach (Topic topic in node.AllTopicsIncludingSelf)
                {
                    Document.RemoveTopic(topic);
                }
            }

            node.Parent = null;
            OnTopicNodeRemoved(this, new TopicNodeRemovedEventArgs(node, this));
        }

        private void OnSubTopicsChanged(object sender, EventArgs e)
        {
            SubTopicsListChanged.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// The sub-topics of the default type, without callouts, floating topics, shapes and
        /// boundaries.
        /// </summary>
        public IEnumerable<TopicNode> Children
        {
            get { return SubTopics.Where(n => n.IsDefaultTopicType); }
        }

        public bool HasChildren
        {
            get { return Children.Any(); }
        }

        public bool HasSubTopics
        {
            get { return SubTopics.Count > 0; }
        }

        public IEnumerable<TopicNode> DirectVisibleChildren
        {
            get { return SubTopics.Where(n => IsExpanded || !n.IsDefaultTopicType); }
        }

        public IEnumerable<TopicNode> AllTopicNodes
        {
            get { return SubTopics.SelectMany(n => n.AllTopicNodesIncludingSelf); }
        }

        public IEnumerable<TopicNode> AllTopicNodesIncludingSelf
        {
            get { return new[] { this }.Concat(AllTopicNodes); }
        }

        public IEnumerable<Topic> AllTopicsIncludingSelf
        {
            get { return AllTopicNodesIncludingSelf.Select(n => n.Topic).Where(t => t != null); }
        }

        public IEnumerable<TopicNode> AllVisibleTopicNodesIncludingSelf
        {
            get { return new[] { this }.Concat(DirectVisibleChildren.SelectMany(n => n.AllVisibleTopicNodesIncludingSelf)); }
        }

        public IEnumerable<TopicNode> AllVisibleTopicNodesIncludingSelfChildrenFirst
        {
            get { return DirectVisibleChildren.SelectMany(n => n.AllVisibleTopicNodesIncludingSelfChildrenFirst).Concat(new[] { this }); }
        }

        public delegate bool VisitorCallBack(TopicNode node);

        /// <summary>
        /// Visits the visible children before their parent and stops at the first visit that
        /// returns false.
        /// </summary>
        public bool PostorderTraversalVisibleTree(VisitorCallBack visitor)
        {
            return DirectVisibleChildren.All(n => n.PostorderTraversalVisibleTree(visitor)) && visitor(this);
        }

        public bool IsDescendantOf(ITopicNode node)
        {
            return ParentHierarchy.Contains(node);
        }

        public ITopicNode FindAncestor(Predicate<ITopicNode> filter)
        {
            return ParentHierarchy.FirstOrDefault(n => filter(n));
        }

        public IEnumerable<ITopicNode> GetTopicNodes(Predicate<ITopicNode> filter, bool includeSelf, bool recursive, bool stopRecursionOnMatch)
        {
            if (includeSelf && filter(this))
            {
                yield return this;
                if (stopRecursionOnMatch)
                {
                    yield break;
                }
            }

            foreach (TopicNode node in SubTopics)
            {
                if (recursive)
                {
                    foreach (ITopicNode match in node.GetTopicNodes(filter, true, true, stopRecursionOnMatch))
                    {
                        yield return match;
                    }
                }
                else if (filter(node))
                {
                    yield return node;
                }
            }
        }

        /// <summary>
        /// Only the nodes none of whose ancestors is in the given set.
        /// </summary>
        public static IEnumerable<TopicNode> GetTopLevelNodes(IEnumerable<TopicNode> nodes)
        {
            var set = new HashSet<TopicNode>(nodes);
            return set.Where(n => !n.ParentHierarchy.Any(set.Contains));
        }

        public static TopicNode GetTopicNodeWithTopic(TopicNode root, string topicId)
        {
            return root.AllTopicNodesIncludingSelf.FirstOrDefault(n => n.Topic != null && n.Topic.Id == topicId);
        }

        #endregion

        #region Adding and removing

        public enum AddLocation
        {
            Above,
            Below
        }

        public bool CanAddChildNode
        {
            get { return !IsLinkLine && !IsBoundary && !IsShape; }
        }

        public bool CanAddSibling
        {
            get { return ParentTopicNode != null && IsDefaultTopicType; }
        }

        public bool CanAddNote
        {
            get { return Topic != null && !IsLinkLine && !IsBoundary && !IsShape; }
        }

        public bool CanAddShape
        {
            get { return !IsLinkLine && !IsBoundary && !IsShape; }
        }

        public bool CanHaveBoundary
        {
            get { return ParentTopicNode != null && CanAddChildNode; }
        }

        public bool CanHaveContentImage
        {
            get { return !IsLinkLine && !IsBoundary; }
        }

        public bool CanHaveFill
        {
            get { return !IsLinkLine; }
        }

        public bool CanDelete()
        {
            return ParentTopicNode != null || (IsLinkLine && Map != null);
        }

        /// <summary>
        /// Adds a new node for the topic as the last sub-topic and returns it, or null when a
        /// handler refuses the node.
        /// </summary>
        public TopicNode AddTopic(Topic topic)
        {
            var node = new TopicNode(topic);
            return AddTopicNode(node) ? node : null;
        }

        public bool AddTopicNode(TopicNode node)
        {
            return InsertTopicNode(SubTopics.Count, node);
        }

        /// <summary>
        /// Adds the node as a sub-topic right above or below one of the sub-topics.
        /// </summary>
        public bool AddTopicNodeRelativeTo(TopicNode node, TopicNode sibling, AddLocation location)
        {
            int index = SubTopics.IndexOf(sibling);
            if (index < 0)
            {
                return false;
            }

            return InsertTopicNode(location == AddLocation.Above ? index : index + 1, node);
        }

        private bool InsertTopicNode(int index, TopicNode node)
        {
            if (!CanAddChildNode || !OnCanAddTopicNode(this, node) || !OnTopicNodeAdding(this, node))
            {
                return false;
            }

            SubTopics.Insert(index, node);
            return true;
        }

        void ITopicNode.AddTopicNode(ITopicNode node)
        {
            AddTopicNode((TopicNode)node);
        }

        /// <summary>
        /// Takes the node out of its parent's sub-topics, or out of the map's link lines.
        /// </summary>
        public void Remove()
        {
            if (IsLinkLine && Map != null)
            {
                Map.RemoveLinkLine(this);
                return;
            }

            TopicNode parent = ParentTopicNode;
            if (parent == null || !OnCanRemoveTopicNode(this, this) || !OnTopicNodeRemoving(this, this))
            {
                return;
            }

            parent.SubTopics.Remove(this);
        }

        public TopicNode Boundary
        {
            get { return SubTopics.FirstOrDefault(n => n.IsBoundary); }
            set
            {
                using (BeginUndoGroup(null))
                {
                    TopicNode old = Boundary;
                    if (old != null)
                    {
                        SubTopics.Remove(old);
                    }

                    if (value != null)
                    {
                        SubTopics.Add(value);
                    }
                }
            }
        }

        /// <summary>
        /// The nearest boundary that encloses this node: its own, or that of its closest ancestor
        /// that has one. A boundary does not enclose itself.
        /// </summary>
        public TopicNode EnclosingBoundary
        {
            get
            {
                TopicNode start = IsBoundary ? (ParentTopicNode == null ? null : ParentTopicNode.ParentTopicNode) : this;
                for (TopicNode node = start; node != null; node = node.ParentTopicNode)
                {
                    TopicNode boundary = node.Boundary;
                    if (boundary != null)
                    {
                        return boundary;
                    }
                }

                return null;
            }
        }

        public TopicNode GetOrCreateBoundary()
        {
            if (Boundary == null)
            {
                Boundary = new TopicNode(new Topic()) { TopicNodeType = TopicNodeType.Boundary };
            }

            return Boundary;
        }

        /// <summary>
        /// Creates a link line from one node to another and adds it to the first node's map.
        /// </summary>
        public static TopicNode CreateLinkLine(TopicNode start, TopicNode end)
        {
            var linkLine = new TopicNode(new Topic()) { TopicNodeType = TopicNodeType.LinkLine };
            linkLine.LinkLineData.StartTopicNodeID = start.Id;
            linkLine.LinkLineData.EndTopicNodeID = end.Id;
            start.Map.AddLinkLine(linkLine);
            return linkLine;
        }

        public void SetStyle(InbuiltStyles style)
        {
            Map map = Map;
            if (map == null || map.Theme == null)
            {
                return;
            }

            TopicNodeStyle themeStyle = style == InbuiltStyles.Highlight1 ? map.Theme.CalloutStyle
                : style == InbuiltStyles.Highlight2 ? map.Theme.FloatingTopicStyle
                : map.Theme.RootTopicStyle;
            if (themeStyle != null)
            {
                View.TopicNodeStyle.CopyFrom(themeStyle);
            }
        }

        #endregion

        #region Copy and paste

        /// <summary>
        /// Writes the nodes, none of which lies under another, with all their topics into one
        /// container.
        /// </summary>
        public static string Copy(IEnumerable<TopicNode> nodes)
        {
            var topLevelNodes = GetTopLevelNodes(nodes).ToArray();
            var allTopics = new XElement("AllTopics");
            foreach (Topic topic in topLevelNodes.SelectMany(n => n.AllTopicsIncludingSelf))
            {
                allTopics.Add(XElement.Parse(topic.ToXml()));
            }

            var nodesXml = new XElement("TopicNodes");
            foreach (TopicNode node in topLevelNodes)
            {
                nodesXml.Add(XElement.Parse(node.ToXml()));
            }

            return new XElement("TopicNodesCopy", allTopics, nodesXml).ToString();
        }

        /// <summary>
        /// Nodes read back from a copy, each joined again to its topic.
        /// </summary>
        public class TopicNodesXmlCopy
        {
            public TopicNodesXmlCopy(string xml)
            {
                XElement copy = XElement.Parse(xml);
                var topics = copy.Element("AllTopics").Elements()
                    .Select(e => new Topic(XElement.Parse(e.ToString())))
                    .ToDictionary(t => t.Id);
                TopLevelTopicNodes = copy.Element("TopicNodes").Elements()
                    .Select(e => new TopicNode(XElement.Parse(e.ToString())))
                    .ToArray();
                foreach (TopicNode node in TopLevelTopicNodes.SelectMany(n => n.AllTopicNodesIncludingSelf))
                {
                    Topic topic;
                    node._topic = node.TopicId != null && topics.TryGetValue(node.TopicId, out topic) ? topic : null;
                }
            }

            public TopicNode[] TopLevelTopicNodes { get; private set; }
        }

        public IEnumerable<TopicNode> Paste(TopicNodesXmlCopy copy, int index)
        {
            return Paste(copy, index, false);
        }

        /// <summary>
        /// Inserts the copied nodes as sub-topics at the index, or at the end for -1. A moved node
        /// keeps its ids; a copied one gets new ids for itself, its sub-topics and their topics.
        /// </summary>
        public IEnumerable<TopicNode> Paste(TopicNodesXmlCopy copy, int index, bool isMove)
        {
            var result = new List<TopicNode>();
            int position = index < 0 || index > SubTopics.Count ? SubTopics.Count : index;
            foreach (TopicNode node in copy.TopLevelTopicNodes)
            {
                if (!isMove)
                {
                    foreach (TopicNode n in node.AllTopicNodesIncludingSelf)
                    {
                        n.Id = Guid.NewGuid().ToString();
                        if (n.Topic != null)
                        {
                            n.Topic.Id = Guid.NewGuid().ToString();
                            n.TopicId = n.Topic.Id;
                        }
                    }
                }

                if (InsertTopicNode(position, node))
                {
                    position++;
                    result.Add(node);
                }
            }

            return result;
        }

        #endregion

        #region Persistence and references

        protected override void OnCommitData()
        {
            base.OnCommitData();
            if (_subTopics != null)
            {
                SetValue(SubTopicsProperty, _subTopics.ToArray());
            }
        }

        public override IEnumerable<string> ResourcesInUse
        {
            get
            {
                IEnumerable<string> own = Topic != null ? Topic.ResourcesInUse : Enumerable.Empty<string>();
                return own.Concat(View.TopicNodeStyle.ResourcesInUse);
            }
        }

        public override IEnumerable<IFilter> GetChildFilters(FilterOptions options)
        {
            if (Topic != null)
            {
                yield return Topic;
            }

            foreach (TopicNode node in SubTopics)
            {
                yield return node;
            }
        }

        #endregion

        #region ITopicNode

        IEnumerable<ITopicNode> ITopicNode.SubTopics
        {
            get { return SubTopics.Cast<ITopicNode>(); }
        }

        IMap ITopicNode.Map
        {
            get { return Map; }
        }

        ITopicNode ITopicNode.Parent
        {
            get { return ParentTopicNode; }
        }

        ITopic ITopicNode.Topic
        {
            get { return Topic; }
        }

        #endregion
    }
}
