/*
 * Keeps the view-side state of one topic node in the attached property store passed to the
 * constructor, and caches child objects (style, layout state, children layout state, shape layout)
 * in fields the first time they are read. Changes flow outward as events. Style and layout-group
 * changes clear cached axis settings through the whole subtree and raise InvalidateAxisLayout.
 * Layout-state, shape and ignore-flag changes raise LayoutInvalidated on this node or on its
 * parent, and expand changes bubble up through every ancestor. The layout angle comes from a walk
 * up the parent chain that adds 180 degrees for each second-group node, and group data that only
 * makes sense under a radial parent is removed before commit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using MineTro.Extensibility;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;

namespace MineTro.Data
{
    /// <summary>
    /// Represents a topic node view that is the view portion of a topic node MVC object.
    /// </summary>
    public class TopicNodeView : AttachedBaseObject
    {
        #region Dependency properties        
        /// <summary>
        /// Key of the map's background style, under the element name the map stores it with.
        /// </summary>
        internal static readonly string STYLE_MAIN = AttachedProperty.RegisterProperty(PayloadLoader.LookupString(6036), PayloadLoader.LookupString(6537), typeof(FillStyle)).XmlElementName;

        private static readonly AttachedProperty TopicNodeStyleProperty = AttachedProperty.RegisterProperty("TopicNodeStyle", "TopicNodeStyle", typeof(TopicNodeStyle));

        /// <summary>
        /// Cached style. Once it is non-null the getter never reads the store again, so the two
        /// handlers below are attached to exactly one instance.
        /// </summary>
        private TopicNodeStyle topicNodeStyle;

        /// <summary>
        /// Gets or sets the topic node style.
        /// </summary>
        /// <value>The topic node style.</value>
        public TopicNodeStyle TopicNodeStyle
        {
            get
            {
                if (this.topicNodeStyle == null)
                {
                    using (this.DisableRegistrations())
                    {
                        var topicNodeStyle = GetValue<TopicNodeStyle>(TopicNodeStyleProperty);
                        // No style is stored yet, so a default one is built, parented to the
                        // owning node, and written back so that later reads return the same
                        // object.
                        if (topicNodeStyle == null)
                        {
                            topicNodeStyle = new TopicNodeStyle("TopicNodeStyle")
                            {
                                // Assign parent
                                Parent = this.Node
                            };

                            SetValue<TopicNodeStyle>(TopicNodeStyleProperty, topicNodeStyle);
                        }
                        
                        // Build Cache
                        topicNodeStyle.PropertyChanged += OnTopicNodeStylePropertyChanged;
                        // Renumbering has two triggers: this handler fires when the children
                        // numbering format changes, and OnTopicNodeStylePropertyChanged fires when
                        // the ChildrenOutlineNumberingStyle property itself is reported changed.
                        topicNodeStyle.ChildrenOutlineNumberingStyle.OnFormatChanged += OnChildrenOutlineNumberingStyleFormatChanged;
                       
                        this.topicNodeStyle = topicNodeStyle;
                    }
                }
                return this.topicNodeStyle;
            }
        }

        /// <summary>
        /// Gets the topic node style followed by all the styles it encloses.
        /// </summary>
        internal IEnumerable<Style> EnclosedStyles
        {
            get
            {
                // Lazy iterator: nothing runs, and the style is not created, until enumeration
                // starts. The topic style always comes first, followed by whatever its own
                // EnclosedStyles yields.
                yield return TopicNodeStyle;

                foreach (Style style in TopicNodeStyle.EnclosedStyles)
                {
                    yield return style;
                }
            }
        }

        void OnChildrenOutlineNumberingStyleFormatChanged(object sender, EventArgs e)
        {
            // Recomputes outline numbers starting at this view's node. The sender and arguments
            // are ignored.
            TopicNode.UpdateOutlineNumbers(Node);
        }

        void OnTopicNodeStylePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are matched case-insensitively. Changing this node's own numbering
            // style clears cached axis settings for the whole subtree and then reports a
            // visibility change on the node.
            if (string.Equals(e.PropertyName, "OutlineNumberingStyle", StringComparison.OrdinalIgnoreCase))
            {
                RaiseAxisLayoutInvalidated();
                Node.InvokeVisibilityChanged(Node, EventArgs.Empty);
            }
            else if (string.Equals(e.PropertyName, "ChildrenOutlineNumberingStyle", StringComparison.OrdinalIgnoreCase))
            {
                TopicNode.UpdateOutlineNumbers(Node);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TopicNodeView"/> class.
        /// </summary>
        public TopicNodeView(BaseObject node, XmlBackedDictionary store)
            : base(node, store)
        {
        }

        /// <summary>
        /// Gets the node.
        /// </summary>
        /// <value>The node.</value>
        public TopicNode Node
        {
            // This is null when UndoParent is not a TopicNode. Most members below dereference Node
            // without a check, so they assume the view belongs to a topic node.
            get { return UndoParent as TopicNode; }
        }

        #region Location
        private static readonly AttachedProperty LocationProperty = AttachedProperty.RegisterProperty("Location", "Location", typeof(Point));

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        public Point Location
        {
            get
            {
                return GetValue<Point>(LocationProperty);
            }
            set
            {
                // The plain setter writes inside a DisableRegistrations scope, while
                // SetLocationAndAddToUndoStack writes the same property without one.
                using (DisableRegistrations())
                {
                    SetValue(LocationProperty, value);
                }
            }
        }

        /// <summary>
        /// Use to track all movement of the node. Don't set this in code, it should only be set by the layout system.
        /// </summary>
        public void SetLocationAndAddToUndoStack(Point location)
        {
            SetValue(LocationProperty, location);
        }
        #endregion

        #region ManualLocation
        private static readonly AttachedProperty ManualLocationProperty = AttachedProperty.RegisterProperty("ManualLocation", "Location", typeof(Point));

        /// <summary>
        /// Gets or sets the manual location.
        /// </summary>
        /// <value>
        /// The manual location.
        /// </value>
        public Point ManualLocation
        {
            get
            {
                return GetValue<Point>(ManualLocationProperty);
            }
            set
            {
                SetValue(ManualLocationProperty, value);
            }
        }
        #endregion

        #region LayoutState
        private static readonly AttachedProperty LayoutStateProperty = AttachedProperty.RegisterProperty("LayoutState", "LayoutState", typeof(LayoutState));

        private LayoutState layoutState;

        /// <summary>
        /// Gets the layout state.
        /// </summary>
        /// <value>The layout state.</value>
        public LayoutState LayoutState
        {
            get
            {
                // First access chooses between a stored state and a fresh child object. Either way
                // the result is cached and PropertyChanged is subscribed once, outside the
                // DisableRegistrations scope.
                if (this.layoutState == null)
                {
                    using (DisableRegistrations())
                    {
                        var storedLayoutState = GetValue<LayoutState>(LayoutStateProperty);
                        if (storedLayoutState == null)
                        {
                            this.layoutState = CreateChildObject(typeof(LayoutState), "LayoutState") as LayoutState;

                            SetValue(LayoutStateProperty, this.layoutState);
                        }
                        else
                        {
                            // A state read from the store gets this view as its UndoParent before
                            // it is cached.
                            storedLayoutState.UndoParent = this;
                            this.layoutState = storedLayoutState;
                        }
                    }
                    layoutState.PropertyChanged += OnLayoutStatePropertyChanged;
                }

                return this.layoutState;
            }
        }

        void OnLayoutStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only mode and direction changes matter here. Listeners of AxisLayoutSettings are
            // notified by name, then a layout pass is requested. Other LayoutState properties are
            // ignored.
            if (e.PropertyName.IsEqualToAny("LayoutMode", "LayoutDirection"))
            {
                this.OnPropertyChanged("AxisLayoutSettings");

                this.RaiseLayoutInvalidated();
            }
        }
        #endregion

        #region ChildrenLayoutState
        private static readonly AttachedProperty ChildrenLayoutStateProperty = AttachedProperty.RegisterProperty("ChildrenLayoutState", "ChildrenLayoutState",
                                                                                                                  typeof(ChildrenLayoutState));

        private ChildrenLayoutState childrenLayoutState;

        /// <summary> 
        /// Gets the children layout state.
        /// </summary>
        /// <value>The children layout state.</value>
        public ChildrenLayoutState ChildrenLayoutState
        {
            get
            {
                // Same lazy pattern as LayoutState, except that no change handler is attached to
                // this object.
                if (this.childrenLayoutState == null)
                {
                    using (DisableRegistrations())
                    {
                        var storedChildrenLayoutState = GetValue<ChildrenLayoutState>(ChildrenLayoutStateProperty);
                        if (storedChildrenLayoutState == null)
                        {
                            this.childrenLayoutState = CreateChildObject(typeof(ChildrenLayoutState), "ChildrenLayoutState") as ChildrenLayoutState;

                            SetValue(ChildrenLayoutStateProperty, this.childrenLayoutState);
                        }
                        else
                        {
                            storedChildrenLayoutState.UndoParent = this;
                            this.childrenLayoutState = storedChildrenLayoutState;
                        }
                    }
                }

                return this.childrenLayoutState;
            }
        }

        /// <summary>
        /// Gets or sets the height of the previous children.
        /// </summary>
        /// <value>The height of the previous children.</value>
        public double PreviousChildrenHeight              
        {
            // Each of these four forwarders touches ChildrenLayoutState, so reading or writing one
            // creates and stores the children layout state if it does not exist yet. The first
            // pair maps to MainGroup and the LeftSide pair to LeftSideGroup.
            get { return ChildrenLayoutState.MainGroup.PreviousChildrenHeight; }
            set { ChildrenLayoutState.MainGroup.PreviousChildrenHeight = value; }
        }

        /// <summary>
        /// Gets or sets the previous children displacement.
        /// </summary>
        /// <value>The previous children displacement.</value>
        public Vector PreviousChildrenDisplacement
        {
            get { return ChildrenLayoutState.MainGroup.PreviousChildrenDisplacement; }
            set { ChildrenLayoutState.MainGroup.PreviousChildrenDisplacement = value; }   
        }


        public double PreviousChildrenHeightLeftSide
        {
            get { return ChildrenLayoutState.LeftSideGroup.PreviousChildrenHeight; }
            set { ChildrenLayoutState.LeftSideGroup.PreviousChildrenHeight = value; }
        }

        public Vector PreviousChildrenDisplacementLeftSide
        {
            get { return ChildrenLayoutState.LeftSideGroup.PreviousChildrenDisplacement; }
            set { ChildrenLayoutState.LeftSideGroup.PreviousChildrenDisplacement = value; }
        }
        #endregion

        #region LayoutInvalidated

        /// <summary>
        /// Backing delegate for LayoutInvalidated, changed only through the compare-and-swap
        /// accessors below.
        /// </summary>
        private EventHandler layoutInvalidated;

        /// <summary>
        /// Occurs when [layout invalidated].
        /// </summary>
        public event EventHandler LayoutInvalidated
        {
            add
            {
                EventHandler handler;
                EventHandler oldValue;

                // Lock-free subscribe: combine the handler with a snapshot and publish the result
                // only if the field still holds that snapshot. If another thread replaced the
                // delegate in between, CompareExchange returns the newer value and the loop
                // retries with it.
                do
                {
                    handler = layoutInvalidated;
                    oldValue = handler;
                    var newValue = (EventHandler)Delegate.Combine(oldValue, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref layoutInvalidated, newValue, oldValue);
                } while (handler != oldValue);
            }

            remove
            {
                EventHandler handler;
                EventHandler oldValue;

                do
                {
                    // Same retry loop as add, but using Delegate.Remove. Removing a handler that
                    // is not subscribed leaves the invocation list unchanged.
                    handler = layoutInvalidated;
                    oldValue = handler;
                    var newValue = (EventHandler)Delegate.Remove(oldValue, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref layoutInvalidated, newValue, oldValue);
                } while (handler != oldValue);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:LayoutInvalidated"/> event.
        /// </summary>
        protected virtual void OnLayoutInvalidated()
        {
            layoutInvalidated.RaiseEvent(this, EventArgs.Empty);
        }

        #endregion
 
        #region LayoutGroup, CalculatedLayoutAngle, AxisLayoutSettings, IsInSecondLayoutGroup
        private static readonly AttachedProperty LayoutGroupProperty = AttachedProperty.RegisterProperty("LayoutGroup", "LayoutGroup", typeof(string));
      
        /// <summary>
        /// Happens when something has changed that would require a children layout pass.
        /// </summary>
        internal void RaiseLayoutInvalidated()
        {
            // Outside callers use this internal entry point, which only forwards to the virtual
            // OnLayoutInvalidated so subclasses can extend the raise.
            OnLayoutInvalidated();
        }

        /// <summary>
        /// Gets or sets the layout group.
        /// </summary>
        /// <value>The layout group.</value>
        public string LayoutGroup
        {
            get { return GetValue<string>(LayoutGroupProperty); }
            set
            {
                SetValue(LayoutGroupProperty, value);
            }
        }

        /// <summary>
        /// Plain field rather than an attached property, so it is never written through SetValue
        /// and starts as false on every new view instance.
        /// </summary>
        private bool isCustomLayoutGroupSet;

        /// <summary>
        /// True if the node belongs to a layout group set by preferences
        /// Defaults to FALSE
        /// </summary>
        public bool IsCustomLayoutGroupSet
        {
            get
            {
                return this.isCustomLayoutGroupSet;
            }
            set
            {
                this.isCustomLayoutGroupSet = value;
            }
        }

        /// <summary>
        /// Gets the calculated layout angle.
        /// </summary>
        /// <value>The calculated layout angle.</value>
        public double CalculatedLayoutAngle
        {
            get
            {
                // Starts from this node's own LayoutAngle. If that angle is explicitly set, no
                // walk happens.
                double layoutAngle = TopicNodeStyle.LayoutStyle.LayoutAngle;

                if (!TopicNodeStyle.LayoutStyle.IsLayoutAngleSet)
                {
                    // The walk starts at this node itself, not its parent, and climbs until it
                    // reaches a floating topic or an ancestor with an explicit angle. It adds 180
                    // for every visited node in the second layout group, and the stopping
                    // ancestor's angle is not added. Example: own angle 0 and unset, this node in
                    // the second group, the parent not, and the grandparent with an angle set
                    // gives 0 + 180 = 180. Two second-group nodes on the way give 360, which the
                    // modulo turns into 0.
                    var parent = Node;
                
                    while (!parent.IsFloatingTopic && !parent.View.TopicNodeStyle.LayoutStyle.IsLayoutAngleSet)
                    {
                        if (parent.View.IsInSecondLayoutGroup)
                            layoutAngle += 180;

                        // Leaving at the root stops the loop before it can dereference a null
                        // parent.
                        if ((parent = parent.ParentTopicNode) == null) 
                            break;
                    }
                }

                return layoutAngle % 360;
            }
        }

        /// <summary>
        /// Occurs when [invalidate axis layout].
        /// </summary>
        public event EventHandler InvalidateAxisLayout
        {
            add
            {
                EventHandler handler;
                EventHandler oldValue;

                do
                {
                    handler = invalidateAxisLayout;
                    oldValue = handler;
                    var newValue = (EventHandler)Delegate.Combine(oldValue, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref invalidateAxisLayout, newValue, oldValue);
                } while (handler != oldValue);
            }

            remove
            {
                EventHandler handler;
                EventHandler oldValue;

                do
                {
                    handler = invalidateAxisLayout;
                    oldValue = handler;
                    var newValue = (EventHandler)Delegate.Remove(oldValue, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref invalidateAxisLayout, newValue, oldValue);
                } while (handler != oldValue);
            }
        }

        /// <summary>
        /// Backing delegate for InvalidateAxisLayout, kept separate from layoutInvalidated and
        /// updated by the same compare-and-swap loop.
        /// </summary>
        private EventHandler invalidateAxisLayout;

        /// <summary>
        /// Happens when something has changed that would require a children layout pass.
        /// </summary>
        private void RaiseAxisLayoutInvalidated()
        {
            // We need to either set this to null or loop over all children topics and 
            // set them to null.
            TopicNodeView topicNodeStyle = this;
            topicNodeStyle.axisLayoutSettings = topicNodeStyle.leftSideAxisLayoutSettings = null;

            // Recursion runs before the raise, so every descendant clears its caches and raises
            // its own InvalidateAxisLayout before this node does. The next read of either axis
            // settings property at any level rebuilds it from the current angle.
            foreach (TopicNode topicNode in Node.SubTopics)
            {
                topicNode.View.RaiseAxisLayoutInvalidated();
            }

            invalidateAxisLayout.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Cache built from CalculatedLayoutAngle. Within this class it is cleared only by
        /// RaiseAxisLayoutInvalidated, together with leftSideAxisLayoutSettings.
        /// </summary>
        private AxisLayoutSettings axisLayoutSettings;

        /// <summary>
        /// Gets the layout configuration
        /// </summary>
        /// <value>The axis layout settings.</value>
        public AxisLayoutSettings AxisLayoutSettings
        {
            get
            {
                if (axisLayoutSettings == null)
                {
                    axisLayoutSettings = new AxisLayoutSettings(CalculatedLayoutAngle);

                    // Radial mode centres the children origin at (0.5, 0.5). Other modes keep
                    // whatever origin a new AxisLayoutSettings starts with.
                    if (TopicNodeStyle.LayoutStyle.LayoutMode == LayoutMode.Radial)
                        axisLayoutSettings.ChildrenOrigin = new Point(0.5, 0.5);
                }

                return axisLayoutSettings;
            }
        }

        private AxisLayoutSettings leftSideAxisLayoutSettings;

        public AxisLayoutSettings LeftSideAxisLayoutSettings
        {
            get
            {
                if (leftSideAxisLayoutSettings == null)
                {
                    double angle = this.CalculatedLayoutAngle;

                    // Mirrors the main axis: 90 becomes (90 + 180) % 360 = 270, and 270 becomes
                    // 450 % 360 = 90.
                    leftSideAxisLayoutSettings = new AxisLayoutSettings((angle + 180) % 360);
                    if (this.TopicNodeStyle.LayoutStyle.LayoutMode == LayoutMode.Radial)
                    {
                        leftSideAxisLayoutSettings.ChildrenOrigin = new Point(0.5, 0.5);
                    }
                }

                return leftSideAxisLayoutSettings;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in second layout group.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is in second layout group; otherwise, <c>false</c>.
        /// </value>
        public bool IsInSecondLayoutGroup
        {
            get
            {
                // Group membership only counts under a radial parent. With a non-radial parent the
                // stored LayoutGroup is ignored and this returns false. A root has no parent and
                // falls through to the stored value.
                if (Node.ParentTopicNode != null)
                {
                    if (Node.ParentTopicNode.View.TopicNodeStyle.LayoutStyle.LayoutMode != LayoutMode.Radial)
                        return false;
                }

                // The comparison ignores case, so a stored group that differs only in case still
                // counts. Null or any other value means the first group.
                return string.Equals(LayoutGroup, LayoutGroups.SecondGroup, StringComparison.InvariantCultureIgnoreCase);
            }
            set
            {
                // Non-default topic types keep their group: the call logs a warning and returns
                // without changing anything.
                if (!Node.IsDefaultTopicType)
                {
                    Logger.Shared.Log(LogSeverity.Warning, "You can only change the layout group on default topics.");
                    return;
                }

                // False stores null rather than a first-group name, so the emptiness check in
                // OnCommitData skips it.
                LayoutGroup = value ? LayoutGroups.SecondGroup : null;
            }
        }
        #endregion

        #region IsRadialLayout, IsLayoutHorizontal, IsLayoutLeftToRight
        /// <summary>
        /// Gets a value indicating whether this instance is radial layout.
        /// </summary>
        public bool IsRadialLayout
        {
            // Reads this node's own mode, whereas IsInSecondLayoutGroup looks at the parent's.
            get { return TopicNodeStyle.LayoutStyle.LayoutMode == LayoutMode.Radial; }
        }

        /// <summary>
        /// Both flags come from the cached AxisLayoutSettings, so they reflect
        /// CalculatedLayoutAngle as of the last axis invalidation.
        /// </summary>
        public bool IsLayoutHorizontal
        { get { return AxisLayoutSettings.IsHorizontal; } }

        public bool IsLayoutLeftToRight
        { get { return AxisLayoutSettings.GrowsLeftToRight; } }
        #endregion

        #region IsExpanded

        /// <summary>
        /// Defaults to true, so a node with nothing stored reads as expanded.
        /// </summary>
        private static readonly AttachedProperty IsExpandedProperty = AttachedProperty.RegisterProperty("IsExpanded", nameof(IsExpanded), typeof(bool),
                                                                                                        new AttachedPropertyMetadata(true));
        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded.
        /// </summary>
        /// <value><c>true</c> if this instance is expanded; otherwise, <c>false</c>.</value>
        public bool IsExpanded
        {
            // The stored value is passed to ContextRelatedProperty.GetValue and that call's result
            // is returned. The setter compares against this result, not the raw stored value.
            get { return ContextRelatedProperty.GetValue(this, "IsExpanded", GetValue<bool>(IsExpandedProperty)); }
            set
            {
                // Setting the current value does nothing: no deselection and no store write.
                if (value != IsExpanded)
                {
                    //deselect everything contracted if no new setting is set for that Node
                    if (value == false)
                    {
                        // On collapse, selection is cleared in the part about to be hidden. For
                        // every default-type child, each selected node among its visible nodes,
                        // including the child itself, is deselected. This node's own selection and
                        // any non-default children are left alone.
                        IEnumerable<TopicNode> allChildren = Node.SubTopics.Where(child => child.IsDefaultTopicType);
                        foreach (TopicNode childTopicNode in allChildren)
                        {
                            IEnumerable<TopicNode> visibleTopicNodes = childTopicNode.AllVisibleTopicNodesIncludingSelf.Where(node => node.IsSelected);
                            foreach (TopicNode topicNode in visibleTopicNodes)
                            {
                                topicNode.IsSelected = false;
                            }
                        }                                                
                    }

                    SetValue(IsExpandedProperty, value);
                }
            }
        }

        protected override void OnPropertyChanged(AttachedProperty property)
        {
            // Base handling runs first. At most one branch then reacts to the property that
            // changed, and any other property gets no extra handling here.
            base.OnPropertyChanged(property);

            if (property == IsExpandedProperty)
            {
                // Bubbles through every ancestor before this view raises its own event.
                OnIsExpandedChanged(this);
            }
            else if (property == LayoutGroupProperty)
            {
                // A group change alters the 180-degree flips in CalculatedLayoutAngle for this
                // node and its subtree, so their cached axis settings are cleared.
                RaiseAxisLayoutInvalidated();
            }
            else if (property == SelectedPluginIndicatorProperty)
            {
                // IsIndicatorShown is derived from this property, so its change notification is
                // sent by name before the dedicated event.
                OnPropertyChanged("IsIndicatorShown");
                selectedPluginIndicatorChanged.RaiseEvent(this, EventArgs.Empty);
            }
            else if (property == ZIndexProperty)
            {
                zIndexChanged.RaiseEvent(this, EventArgs.Empty);
            }
            else if (property == IgnoreShapeInLayoutProperty)
            {
                // The ignore flag affects how the parent arranges its children, so the parent's
                // layout is invalidated. A root has no parent to invalidate.
                if (Node.ParentTopicNode != null)
                    Node.ParentTopicNode.View.RaiseLayoutInvalidated();
            }
            else if (property == LocationProperty)
            {
                // Only shape nodes with a parent trigger a relayout when moved. Ordinary topics
                // that move do not.
                if (Node.IsShape && Node.ParentTopicNode != null)
                    Node.ParentTopicNode.View.RaiseLayoutInvalidated();
            }
        }


        private static readonly AttachedProperty IgnoreShapeInLayoutProperty = AttachedProperty.RegisterProperty("IgnoreShapeInLayout", "IgnoreShapeInLayout", typeof(bool));

        /// <summary>
        /// Gets or sets a value indicating whether [ignore shape in layout].
        /// </summary>
        public bool IgnoreShapeInLayout
        {
            get { return GetValue<bool>(IgnoreShapeInLayoutProperty); }
            set { SetValue(IgnoreShapeInLayoutProperty, value); }
        }
        
        /// <summary>
        /// Occurs when [is expanded changed].
        /// </summary>
        public event EventHandler IsExpandedChanged;
                
        /// <summary>
        /// Raises the <see cref="E:IsExpandedChanged"/> event.
        /// </summary>
        protected virtual void OnIsExpandedChanged(object sender)
        {
            // Recursion reaches the root first, then each level raises on the way back, always
            // passing the original sender. Example: for a change on a grandchild, the root raises
            // first, then the child, then the grandchild, each with the grandchild's view as
            // sender.
            if (Node.ParentTopicNode != null)
            {
                if (Node.ParentTopicNode.View != null)
                    Node.ParentTopicNode.View.OnIsExpandedChanged(sender);
            }

            IsExpandedChanged.RaiseEvent(sender, EventArgs.Empty);
        }
        #endregion

        #region IsEditing, IsEditingChanged
        private bool isEditing;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is editing.
        /// </summary>
        /// <value><c>true</c> if this instance is editing; otherwise, <c>false</c>.</value>
        public bool IsEditing
        {
            get { return this.isEditing; }
            set
            {
                // Kept only in a field. The notification by name comes before IsEditingChanged,
                // and an unchanged value raises neither.
                if (isEditing != value)
                {
                    // we can't persistent bound this property as it's modal
                    this.isEditing = value;

                    OnPropertyChanged(nameof(IsEditing));
                    OnIsEditingChanged(this);
                }
            }
        }
        
        /// <summary>
        /// Occurs when [is editing changed].
        /// </summary>
        public event EventHandler IsEditingChanged;
                
        /// <summary>
        /// Raises the <see cref="E:IsEditingChanged"/> event.
        /// </summary>
        protected virtual void OnIsEditingChanged(object sender)
        {
            if (IsEditingChanged != null)
                IsEditingChanged(sender, EventArgs.Empty);
        }
        #endregion

        #region CaretOffset
        private int caretOffset;

        /// <summary>
        /// Gets or sets the caret offset.
        /// </summary>
        /// <value>The caret offset.</value>
        public int CaretOffset
        {
            get { return this.caretOffset; }
            set
            {
                // An unchanged offset adds no undo entry.
                if (CaretOffset.Equals(value))
                    return;

                // The old value is captured before it is overwritten so the undo action can
                // restore it. That action assigns through this same setter, so undoing also passes
                // the equality check above.
                int undoCaretOffset = caretOffset;
                MineTro.Utils.UndoManager.Add(this, () => { CaretOffset = undoCaretOffset; });            

                this.caretOffset = value;
            }
        }
        #endregion

        #region TopicShapeLayout
        private static readonly AttachedProperty TopicShapeLayoutProperty = AttachedProperty.RegisterProperty("TopicShapeLayout", "TopicShapeLayout", typeof(InternalTopicShapeLayout));

        private InternalTopicShapeLayout topicShapeLayout;

        /// <summary>
        /// Gets the topic shape layout.
        /// </summary>
        /// <value>The topic shape layout.</value>
        public InternalTopicShapeLayout TopicShapeLayout
        {
            get
            {
                // Same lazy pattern as LayoutState, except that a stored layout gets its
                // UndoParent through an AttachedBaseObject cast and no change handler is attached.
                if (this.topicShapeLayout == null)
                {
                    using (DisableRegistrations())
                    {
                        var storedTopicShapeLayout = GetValue<InternalTopicShapeLayout>(TopicShapeLayoutProperty);
                        if (storedTopicShapeLayout == null)
                        {
                            this.topicShapeLayout = CreateChildObject(typeof(InternalTopicShapeLayout), "TopicShapeLayout") as InternalTopicShapeLayout;

                            SetValue(TopicShapeLayoutProperty, this.topicShapeLayout);
                        }
                        else
                        {
                            storedTopicShapeLayout.UndoParent = this;
                            this.topicShapeLayout = storedTopicShapeLayout;
                        }
                    }
                }

                return this.topicShapeLayout;
            }
        }
        #endregion

        /// <summary>
        /// Raises the <see cref="E:System.Windows.DependencyObject.Changed"/> event before the Data Events are committed to disk.
        /// If overriding then don't forget to call the base implementation.
        /// </summary>
        /// <remarks>
        /// Commit data.
        /// </remarks>
        protected override void OnCommitData()
        {
            // Non-radial nodes have no left side of children, so that group is dropped before
            // committing.
            if (TopicNodeStyle.LayoutStyle.LayoutMode != LayoutMode.Radial)
            {
                // Ensure layout group removed
                ChildrenLayoutState.RemoveLeftSideGroup();
            }

            // A non-empty group is kept only on a root or under a radial parent, which matches
            // what IsInSecondLayoutGroup reads. Otherwise it is cleared here so the committed data
            // drops it.
            if (!String.IsNullOrEmpty(LayoutGroup))
            {
                // Parent is not radial
                if (Node.ParentTopicNode != null && Node.ParentTopicNode.View.TopicNodeStyle.LayoutStyle.LayoutMode != LayoutMode.Radial)
                {
                    LayoutGroup = null;
                }
            }

            // The cleanup runs before the base call, so the base commit sees the normalised
            // values.
            base.OnCommitData();
        }

        #endregion

        #region ZIndex

        /// <summary>
        /// The default of 0 is also the value HasZIndexValue compares against.
        /// </summary>
        private static readonly AttachedProperty ZIndexProperty = AttachedProperty.RegisterProperty("ZIndex", "ZIndex", typeof(int), new AttachedPropertyMetadata(0));

        /// <summary>
        /// Gets or sets the Z-index.
        /// </summary>
        /// <value>The Z-index.</value>
        public int ZIndex
        {
            get { return GetValue<int>(ZIndexProperty); }
            set { SetValue(ZIndexProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has z-index value set.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has z-index value; otherwise, <c>false</c>.
        /// </value>
        public bool HasZIndexValue
        {
            // Compares with the registered default, so a ZIndex explicitly set to 0 reads as
            // having no value.
            get { return ZIndex != (int)ZIndexProperty.PropertyMetadata.DefaultValue; }
        }

        /// <summary>
        /// Backing delegate for ZIndexChanged, raised from OnPropertyChanged whenever the ZIndex
        /// property changes.
        /// </summary>
        private EventHandler zIndexChanged;

        /// <summary>
        /// Occurs when <see cref="ZIndex"/> has changed.
        /// </summary>
        public event EventHandler ZIndexChanged
        {
            add
            {
                EventHandler handler;
                EventHandler oldValue;

                // Same compare-and-swap subscription loop as LayoutInvalidated, applied to
                // zIndexChanged.
                do
                {
                    handler = zIndexChanged;
                    oldValue = handler;
                    var newValue = (EventHandler)Delegate.Combine(oldValue, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref zIndexChanged, newValue, oldValue);
                } while (handler != oldValue);
            }

            remove
            {
                EventHandler handler;
                EventHandler oldValue;

                do
                {
                    handler = zIndexChanged;
                    oldValue = handler;
                    var newValue = (EventHandler)Delegate.Remove(oldValue, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref zIndexChanged, newValue, oldValue);
                } while (handler != oldValue);
            }
        }
        #endregion

        #region SelectedPluginIndicator
        static readonly AttachedProperty SelectedPluginIndicatorProperty = AttachedProperty.RegisterProperty("SelectedPluginIndicator", "SelectedPluginIndicator", typeof(string));

        /// <summary>
        /// Gets or sets the selected plugin indicator.
        /// </summary>
        /// <value>The selected plugin indicator.</value>
        public string SelectedPluginIndicator
        {
            get { return GetValue<string>(SelectedPluginIndicatorProperty); }
            set { SetValue(SelectedPluginIndicatorProperty, value); }
        }

        /// <summary>
        /// Backing delegate for SelectedPluginIndicatorChanged, raised from OnPropertyChanged after
        /// the IsIndicatorShown notification.
        /// </summary>
        private EventHandler selectedPluginIndicatorChanged;

        /// <summary>
        /// Occurs when [selected plugin indicator changed].
        /// </summary>
        public event EventHandler SelectedPluginIndicatorChanged
        {
            add
            {
                EventHandler handler;
                EventHandler oldValue;

                do
                {
                    handler = selectedPluginIndicatorChanged;
                    oldValue = handler;
                    var newValue = (EventHandler)Delegate.Combine(oldValue, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref selectedPluginIndicatorChanged, newValue, oldValue);
                } while (handler != oldValue);
            }

            remove
            {
                EventHandler handler;
                EventHandler oldValue;

                do
                {
                    handler = selectedPluginIndicatorChanged;
                    oldValue = handler;
                    var newValue = (EventHandler)Delegate.Remove(oldValue, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref selectedPluginIndicatorChanged, newValue, oldValue);
                } while (handler != oldValue);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has indicator.
        /// </summary>
        /// <value><c>true</c> if this instance has indicator; otherwise, <c>false</c>.</value>
        public bool IsIndicatorShown
        {
            // Null and empty both count as no indicator.
            get { return !string.IsNullOrEmpty(SelectedPluginIndicator); }
        }
        #endregion

        #region Internal Properties
        #region ShouldApplyBaselineOffset
        /// <summary>
        /// Gets a value indicating whether this <see cref="TopicNodeView"/> is should apply baseline offset.
        /// </summary>
        /// <value><c>true</c> if should apply baseline offset; otherwise, <c>false</c>.</value>
        public bool ShouldApplyBaselineOffset
        {
            get
            {
                // Text shapes never get the baseline offset, whatever the orientation.
                ShapeType shapeType = TopicNodeStyle.ShapeStyle.TopicShapeStyle.ShapeType;

                switch (shapeType)
                {
                    case ShapeType.Text:
                        return false;
                }

                // A child whose axis orientation differs from its parent's gets no offset, while a
                // non-text root always does. Both sides read cached AxisLayoutSettings and create
                // them if needed.
                if (Node.ParentTopicNode != null)
                {
                    if (AxisLayoutSettings.Orientation != Node.ParentTopicNode.View.AxisLayoutSettings.Orientation)
                        return false;
                }

                return true;
            }
        }
        #endregion
        #endregion
    }
}
