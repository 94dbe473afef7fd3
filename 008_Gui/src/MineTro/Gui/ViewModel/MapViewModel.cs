/*
 * Mirrors a Map as a tree of TopicNodeViewModel objects, one per visible topic, keyed by topic
 * node. It queues topics for layout, runs the layout through a BackgroundJob, and writes the
 * finished positions back to the view models. Initialize builds the tree in pre-order and, when
 * auto update is on, subscribes to map events. Each change handler brackets its work with
 * BeginModelUpdate and EndModelUpdate, so ChangeVisibility only queues topics and EndModelUpdate
 * schedules one layout pass for all of them. The class also keeps presentation slides in step with
 * removed or collapsed topics, and it blends fill layers to estimate the colour behind a topic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Artefact.Animation;
using MineTro.Data;
using MineTro.Gui.ViewModel.Shapes;
using MineTro.Utils;

namespace MineTro.Gui.ViewModel {
    /// <summary>
    /// Represents a view model for the visual representation of a map.
    /// Contains the view models of all its topics.
    /// </summary>
    public class MapViewModel : FrameworkElement, IVersionControllable, IDisposable {
        #region Private Members

        /// <summary>
        /// Contains all topics which have to be laid out with the next layout pass.
        /// </summary>
        private List<TopicNode> _topicsInNeedOfInitialPositioning;

        /// <summary>
        /// Contains the link lines which have to be updated with the next link line change notification.
        /// </summary>
        private HashSet<TopicNode> _currentLinkLines;

        /// <summary>
        /// Backing delegates for the events declared below, which add and remove handlers through
        /// Delegate.Combine and Delegate.Remove; most are raised through RaiseEvent, while
        /// LayoutChanged is also raised from a local copy in RaiseLayoutChanged.
        /// </summary>
        private EventHandler<LayoutChangedEventArg> _layoutChangedEvent;

        private EventHandler<TopicRemoviedEventArg> _topicRemovedEvent;
        private EventHandler<GenericEventArgs<IEnumerable<TopicNode>>> _linkLineChangedEvent;
        private EventHandler<GenericEventArgs<IEnumerable<TopicNode>>> _linkLineRemovedEvent;

        /// <summary>
        /// True from the moment UpdateLayout schedules a pass until ExecuteLayoutUpdate starts it;
        /// while it is set, further UpdateLayout calls reuse the job id already assigned instead of
        /// taking a new one.
        /// </summary>
        private bool _layoutExecutionArranged;

        /// <summary>
        /// Created in Initialize from the root topic and null before that, which is why
        /// Map_TopicNodeAdded checks it before assigning a layout group.
        /// </summary>
        private RadialLayoutBalancer _radialLayoutBalancer;

        /// <summary>
        /// Set by BeginModelUpdate and cleared by EndModelUpdate or CancelModelUpdate; while it is
        /// set, ChangeVisibility only queues topics and never calls UpdateLayout itself.
        /// </summary>
        private bool _processingTopicStateChangeOperation;

        /// <summary>
        /// Copied from the constructor's enableAutoUpdate; it decides whether map events are
        /// observed, is handed to every view model and to WriteLayoutState, and gates all slide
        /// work in PartlyUpdateLayout(TopicNode, TopicNode).
        /// </summary>
        private bool _notifyModelAutomatically;
        /// <summary>
        /// True only while RootTopic_IsExpandedChanged runs, so the add and remove handlers fired
        /// during an expand or collapse skip their own slide updates.
        /// </summary>
        private bool _performingTopicStateChangeOperation;
        private EventHandler _backgroundChangedEvent;

        /// <summary>
        /// Pending delayed layout pass; it is non-null only while a smooth pass waits, and
        /// UpdateLayout stops and replaces it when a new request arrives.
        /// </summary>
        private Timeout _animationRecalculationTimer;

        /// <summary>
        /// True when the pending pass was queued on the dispatcher rather than on the timer;
        /// UpdateLayout then returns early, because that queued pass will take every topic queued
        /// before it runs.
        /// </summary>
        private bool _layoutExecutionDispatched;

        private Map _map;

        /// <summary>
        /// Keeps at most one SchedulePartlyUpdate callback outstanding; a request made while one is
        /// pending is dropped rather than merged.
        /// </summary>
        private bool _isLayoutPending;

        /// <summary>
        /// When set, PartlyUpdateLayout collects removed topics in _invalidSlides instead of
        /// pruning slides at once; CheckSlidesForRemovedTopics handles them later.
        /// </summary>
        private bool _isInMovingTopicOperation;

        /// <summary>
        /// One entry for each topic that has a live view model; CreateTopicNodeViewModelFromModel
        /// adds entries, TransferProperties removes and disposes them, and ApplyLayout compares its
        /// count with the count captured in a layout request.
        /// </summary>
        private readonly Dictionary<TopicNode, TopicNodeViewModel> _topicDictionary = new Dictionary<TopicNode, TopicNodeViewModel>();

        /// <summary>
        /// Topics removed during a move operation whose slide cleanup is deferred until
        /// CheckSlidesForRemovedTopics.
        /// </summary>
        private readonly List<TopicNode> _invalidSlides = new List<TopicNode>();

        #endregion

        #region Events

        /// <summary>
        /// Raised with the changed view models after a full pass, carrying the request's job id as
        /// its version, or after a partial update, carrying PartlyUpdateRoot.
        /// </summary>
        public event EventHandler<LayoutChangedEventArg> LayoutChanged {
            add { _layoutChangedEvent = (EventHandler<LayoutChangedEventArg>)Delegate.Combine(_layoutChangedEvent, value); }
            remove { _layoutChangedEvent = (EventHandler<LayoutChangedEventArg>)Delegate.Remove(_layoutChangedEvent, value); }
        }

        public event EventHandler<TopicRemoviedEventArg> TopicRemoved {
            add { _topicRemovedEvent = (EventHandler<TopicRemoviedEventArg>)Delegate.Combine(_topicRemovedEvent, value); }
            remove { _topicRemovedEvent = (EventHandler<TopicRemoviedEventArg>)Delegate.Remove(_topicRemovedEvent, value); }
        }

        public event EventHandler<GenericEventArgs<IEnumerable<TopicNode>>> LinkLineChanged {
            add { _linkLineChangedEvent = (EventHandler<GenericEventArgs<IEnumerable<TopicNode>>>)Delegate.Combine(_linkLineChangedEvent, value); }
            remove { _linkLineChangedEvent = (EventHandler<GenericEventArgs<IEnumerable<TopicNode>>>)Delegate.Remove(_linkLineChangedEvent, value); }
        }

        public event EventHandler<GenericEventArgs<IEnumerable<TopicNode>>> LinkLineRemoved {
            add { _linkLineRemovedEvent = (EventHandler<GenericEventArgs<IEnumerable<TopicNode>>>)Delegate.Combine(_linkLineRemovedEvent, value); }
            remove { _linkLineRemovedEvent = (EventHandler<GenericEventArgs<IEnumerable<TopicNode>>>)Delegate.Remove(_linkLineRemovedEvent, value); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Runs the layout computation; its Id is assigned by UpdateLayout and serves as the
        /// version number of the next pass.
        /// </summary>
        internal BackgroundJob LayoutModel {
            get;
            private set;
        }

        /// <summary>
        /// Reads the job id most recently assigned by UpdateLayout; completed passes report the
        /// JobId of their own request, and the double-click commit reports 0.
        /// </summary>
        public long LatestVersionNumber {
            get { return LayoutModel.Id; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MapViewModel"/> class.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="flowDirection"></param>
        /// <param name="enableAutoUpdate">
        /// If <c>true</c>, the <paramref name="map"/>will be continuously observed for changes.
        /// Thus map will not have to be manually updated when certain changes occur.
        /// </param>
        public MapViewModel(Map map, FlowDirection flowDirection, bool enableAutoUpdate)
            : this() {
            // Only stores its inputs; no view model exists until Initialize is called.
            _map = map;
            FlowDirection = flowDirection;
            _notifyModelAutomatically = enableAutoUpdate;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MapViewModel"/> class.
        /// </summary>
        private MapViewModel() {
            // Subscribed in the private constructor, which the public one chains to first, so
            // every instance listens for completed layouts.
            LayoutModel = new BackgroundJob();
            LayoutModel.LayoutCompleted += LayoutModel_LayoutCompleted;
        }

        /// <summary>
        /// Must run once before any map event is handled, because it creates the queue list and the
        /// link-line set that every handler and ChangeVisibility use.
        /// </summary>
        public void Initialize() {
            _topicsInNeedOfInitialPositioning = new List<TopicNode>();

            // The performance-watch scopes only time the enclosed work and do not change its
            // result.
            using (var performace = PerformanceWatch.GetWatch(ResourceStrings.GetDecodedString(30137), null).Start(false)) {
                // Batching here means each ChangeVisibility raised while view models are created
                // only queues its topic; the EndModelUpdate below then schedules one layout pass
                // for the whole map.
                BeginModelUpdate();

                using (var performceExpand = PerformanceWatch.GetWatch(ResourceStrings.GetDecodedString(30116), null).Start(false)) {
                    // Build a tree from the map, for convenient processing
                    ExpandSubtree();

                    _currentLinkLines = new HashSet<TopicNode>();

                    // Hidden link lines are skipped; the collected set is sent with the next
                    // LinkLineChanged and then cleared.
                    foreach (var linkLine in _map.LinkLines) {
                        if (linkLine.IsHidden) {
                            continue;
                        }

                        _currentLinkLines.Add(linkLine);
                    }

                    // Built after the whole view-model tree exists, so later additions can be
                    // assigned a layout group.
                    _radialLayoutBalancer = new RadialLayoutBalancer(_map.RootTopic);

                    // Observation starts only when auto update was requested, whereas Dispose
                    // always runs EndModelObservation; removing a handler that was never added has
                    // no effect.
                    if (_notifyModelAutomatically) {
                        BeginModelObservation();
                    }
                }

                EndModelUpdate();
            }
        }

        /// <summary>
        /// Start observing the map model. All changes will be automatically reflected
        /// in the MapViewModel. Make sure to call <see cref="EndModelObservation"/> 
        /// before re-initializing the map.
        /// </summary>
        private void BeginModelObservation() {
            // EndModelObservation must remove exactly this set of handlers, including the one on
            // the root topic's view.
            _map.TopicNodeAdded += Map_TopicNodeAdded;
            _map.TopicNodeRemoved += Map_TopicNodeRemoved;
            _map.RootTopic.View.IsExpandedChanged += RootTopic_IsExpandedChanged;
            _map.LinkLineAdded += Map_LinkLineAdded;
            _map.LinkLineRemoved += Map_LinkLineRemoved;
            _map.ColorSetChanged += Map_ColorSetChanged;
            _map.FontSetChanged += Map_FontSetChanged;
            _map.ThemeChanged += Map_ThemeChanged;
            _map.BackgroundStyleChanged += Map_BackgroundStyleChanged;
        }

        /// <summary>
        /// Stop observing all model changes. Call this before discarding
        /// <see cref="MapViewModel"/> without discarding the map.
        /// </summary>
        private void EndModelObservation() {
            _map.TopicNodeAdded -= Map_TopicNodeAdded;
            _map.TopicNodeRemoved -= Map_TopicNodeRemoved;
            _map.RootTopic.View.IsExpandedChanged -= RootTopic_IsExpandedChanged;
            _map.LinkLineAdded -= Map_LinkLineAdded;
            _map.LinkLineRemoved -= Map_LinkLineRemoved;
            _map.ColorSetChanged -= Map_ColorSetChanged;
            _map.FontSetChanged -= Map_FontSetChanged;
            _map.ThemeChanged -= Map_ThemeChanged;
            _map.BackgroundStyleChanged -= Map_BackgroundStyleChanged;
        }

        /// <summary>
        /// Reacts to a topic being expanded or collapsed: on collapse it removes view models of
        /// newly hidden topics, and on expand it creates or re-queues view models for the subtree.
        /// </summary>
        private void RootTopic_IsExpandedChanged(object sender, EventArgs e) {
            var view = sender as TopicNodeView;

            // A hidden topic has no view model to update, so nothing is done for it.
            if (view.Node.IsHidden) {
                return;
            }

            // Tells the add and remove handlers raised during this operation to skip slide
            // updates; the finally block resets it even if a step throws.
            _performingTopicStateChangeOperation = true;

            BeginModelUpdate();

            try {
                if (view.Node.IsExpanded == false) {
                    // Remove the view models of all newly hidden nodes.
                    var allCollapsedNodes = view.Node.AllTopicNodes.Where(n => n.IsHidden);
                    TransferProperties(allCollapsedNodes.Select(n => new KeyValuePair<TopicNode, TopicNode>(n, n.ParentTopicNode)), true);

                    // Link lines touching the collapsed subtree are reported as removed so their
                    // visuals can be dropped.
                    var linkLinesToUpdate = _map.FindAllLinkLinesConnectedToTree(view.Node);
                    _linkLineRemovedEvent.RaiseEvent(this, new GenericEventArgs<IEnumerable<TopicNode>>(linkLinesToUpdate));
                } else {
                    // When expanding, newly visible link lines need to be added and link lines
                    // which are already visible need to be updated.
                    ExpandSubtree(view.Node);

                    var allNewLinkLineViews = _map.FindAllLinkLinesConnectedToTree(view.Node);

                    // Only visible link lines are queued for the next LinkLineChanged.
                    foreach (var newlyVisibleLinkLine in allNewLinkLineViews.Where(l => l.IsHidden == false)) {
                        _currentLinkLines.Add(newlyVisibleLinkLine);
                    }
                }

                // Keeps the collapsed-topic list of the slide being edited in step with the new
                // expansion state.
                OnTopicExpandedChanged(view.Node);
            } finally {
                // Closes the batch, so all topics queued by the steps above share one layout pass.
                EndModelUpdate();
                _performingTopicStateChangeOperation = false;
            }
        }

        /// <summary>
        /// Before Initialize, Root is null and there is nothing to restyle, so the handler returns
        /// early.
        /// </summary>
        private void Map_ThemeChanged(object sender, EventArgs e) {
            if (Root == null) {
                return;
            }

            // The theme is reapplied, layouts are invalidated and visuals refreshed inside one
            // batch, so any topics queued meanwhile are laid out in a single pass.
            BeginModelUpdate();

            try {
                Root.ApplyThemeAlsoInChildren();
                InvalidateAllTopicLayouts();
                UpdateVisualsOfAllTopics();
            } finally {
                EndModelUpdate();
            }
        }

        private void Map_FontSetChanged(object sender, EventArgs e) {
            UpdateVisualsOfAllTopics();
        }

        /// <summary>
        /// A colour-set change invalidates every topic layout and asks the BackgroundChanged
        /// listeners to redraw the background.
        /// </summary>
        private void Map_ColorSetChanged(object sender, EventArgs e) {
            InvalidateAllTopicLayouts();
            _backgroundChangedEvent.RaiseEvent(this, EventArgs.Empty);
        }

        private void Map_BackgroundStyleChanged(object sender, EventArgs e) {
            _backgroundChangedEvent.RaiseEvent(null, EventArgs.Empty);
            InvalidateAllTopicLayouts();
        }

        private void InvalidateAllTopicLayouts() {
            if (Root == null) {
                return;
            }

            Root.InvalidateTopicAlsoInChildren();
        }

        private void UpdateVisualsOfAllTopics() {
            if (Root == null) {
                return;
            }

            Root.UpdateVisualAlsoInChildren();
        }

        /// <summary>
        /// Looks up the root topic's view model; it is null before Initialize or when the root has
        /// no entry.
        /// </summary>
        public TopicNodeViewModel Root {
            get { return GetTopicNodeViewModel(_map.RootTopic); }
        }

        public event EventHandler BackgroundChanged {
            add { _backgroundChangedEvent = (EventHandler)Delegate.Combine(_backgroundChangedEvent, value); }
            remove { _backgroundChangedEvent = (EventHandler)Delegate.Remove(_backgroundChangedEvent, value); }
        }

        /// <summary>
        /// Returns null both for a null node and for a node without a view model, so callers must
        /// check the result.
        /// </summary>
        public TopicNodeViewModel GetTopicNodeViewModel(TopicNode node) {
            if (node == null) {
                return null;
            }

            if (_topicDictionary.ContainsKey(node)) {
                return _topicDictionary[node];
            }

            return null;
        }

        /// <summary>
        /// Always schedules a pass, even when nothing was queued; ExecuteLayoutUpdate then either
        /// sends pending link lines or processes an empty request.
        /// </summary>
        private void EndModelUpdate() {
            _processingTopicStateChangeOperation = false;
            UpdateLayout(false);
        }

        /// <summary>
        /// Ends a batch without scheduling; WriteLayoutStates uses it so that writing layout
        /// results does not start yet another pass.
        /// </summary>
        private void CancelModelUpdate() {
            _processingTopicStateChangeOperation = false;
        }

        private void BeginModelUpdate() {
            _processingTopicStateChangeOperation = true;
        }

        public bool IsLayoutExecutionArranged {
            get { return _layoutExecutionArranged; }
        }

        /// <summary>
        /// Three paths: without a queue the layout runs at once with a fresh id, with smoothly set
        /// the pass waits on a timer, and otherwise it is queued on the dispatcher. For example,
        /// two ChangeVisibility calls outside a batch: the first assigns an id, sets both flags and
        /// calls BeginInvoke, and the second finds the pass already arranged and dispatched and
        /// returns, so one pass lays out both topics.
        /// </summary>
        private void UpdateLayout(bool smoothly = false) {
            // Without the queue there is no batching, and every call runs a full layout
            // synchronously under a new id.
            if (LayoutModel.UseQueue == false) {
                LayoutModel.AssignId();
                ExecuteLayoutUpdate();
                return;
            }

            // An already dispatched pass will pick up everything queued so far, so nothing more is
            // needed; a waiting timer is stopped so the request below can replace it.
            if (_layoutExecutionArranged) {
                if (_layoutExecutionDispatched) {
                    return;
                }

                if (_animationRecalculationTimer != null) {
                    _animationRecalculationTimer.Stop();
                    _animationRecalculationTimer = null;
                }
            }

            // An id is taken only when a new arrangement starts, so every request batched into one
            // pass shares a single version number.
            if (_layoutExecutionArranged == false) {
                LayoutModel.AssignId();
            }

            _layoutExecutionArranged = true;

            // We want to execute the layout updates in a small delay.
            // Therefore all changes are batched together.
            if (smoothly) {
                _layoutExecutionDispatched = false;

                // Each new smooth request restarts this delay, so a burst of changes produces one
                // pass after the last change.
                _animationRecalculationTimer = new Timeout(500, true).OnComplete(
                    animation => {
                        _animationRecalculationTimer = null;
                        ExecuteLayoutUpdate();
                    });
            } else {
                _layoutExecutionDispatched = true;

                // The dispatcher runs the pass after the current work on the UI thread, so calls
                // made in the same turn only add topics to the queue.
                Dispatcher.BeginInvoke(new Action(ExecuteLayoutUpdate));
            }
        }

        private void ExecuteLayoutUpdate() {
            // Cleared first, so any change made while this pass is being prepared schedules a new
            // one.
            _layoutExecutionArranged = false;

            var nodes = _topicsInNeedOfInitialPositioning;

            // The queue is swapped for a fresh list, so topics queued from now on belong to the
            // next pass.
            _topicsInNeedOfInitialPositioning = new List<TopicNode>();

            // With no topics queued but link lines pending, only LinkLineChanged is raised and no
            // layout runs; when both are empty, an empty request is still processed.
            if (nodes.Count == 0 && _currentLinkLines.IsEmpty() == false) {
                RaiseLinkLineChanged();
                return;
            }

            // A layout pass still running is cancelled and its topics are laid out again.
            if (LayoutModel.IsIdle == false) {
                // Topics from the running request are merged in without duplicates, so cancelling
                // it loses none of them.
                foreach (var node in LayoutModel.Request.Nodes) {
                    if (nodes.Contains(node) == false) {
                        nodes.Add(node);
                    }
                }

                LayoutModel.Cancel();
            }

            // The request carries the dictionary, so ApplyLayout can later tell whether view
            // models were added or removed while it ran.
            LayoutModel.Process(new LayoutRequest(nodes, _topicDictionary));
        }

        /// <summary>
        /// Completion may be reported off the UI thread, so the result is applied directly only
        /// when the dispatcher has access and is marshalled to it otherwise.
        /// </summary>
        private void LayoutModel_LayoutCompleted(object sender, GenericEventArgs<LayoutRequest> e) {
            if (Dispatcher.CheckAccess()) {
                ApplyLayout(e.Value);
            } else {
                Dispatcher.BeginInvoke(new Action(() => ApplyLayout(e.Value)));
            }
        }

        private void ApplyLayout(LayoutRequest request) {
            // If view models were added or removed since the request was built, the result is
            // discarded; those changes go through ChangeVisibility, which queues topics for
            // another pass.
            if (request.ViewModels.Count != _topicDictionary.Count) {
                return;
            }

            // Only the job's current request marks it idle, so a stale completion cannot free a
            // job that is running a newer request.
            if (LayoutModel.Request == request) {
                LayoutModel.IsIdle = true;
            }

            CommitLayout(request.RootLayout, request.JobId, false);
        }

        /// <summary>
        /// The order matters: layout states are written to the model first, CollectChangedTopics
        /// then applies the layout nodes to the view models, LayoutChanged is raised, and only then
        /// are link lines touching the moved topics refreshed.
        /// </summary>
        private void CommitLayout(TopicLayoutNode layoutRoot, long versionNumber, bool registerUndo = false) {
            WriteLayoutStates(layoutRoot, registerUndo);

            IEnumerable<TopicNodeViewModel> changedTopics;

            using (PerformanceWatch.GetWatch(ResourceStrings.GetDecodedString(30149), null).Start(false)) {
                changedTopics = CollectChangedTopics(Root, false);
            }

            using (PerformanceWatch.GetWatch(ResourceStrings.GetDecodedString(30197), null).Start(false)) {
                RaiseLayoutChanged(changedTopics, versionNumber);
            }

            UpdateLinkLinesOfTopics(changedTopics.Select(t => t.TopicNode));
        }

        /// <summary>
        /// Walks the visible tree and applies each layout node, returning the topics whose offset
        /// changed, children before their parent. Example: the root is unchanged, its child A
        /// moved, and A's child B did not move; B is called with parentChanged true, so an
        /// inherited colour is refreshed, and the result is just [A].
        /// </summary>
        private IEnumerable<TopicNodeViewModel> CollectChangedTopics(TopicNodeViewModel model, bool parentChanged = false) {
            var changedTopics = new List<TopicNodeViewModel>();

            // A view model without a layout node contributes nothing, and its subtree is not
            // visited.
            if (model.LayoutNode == null) {
                return changedTopics;
            }

            // Read before ApplyLayoutNode runs, so the flag reflects the layout just computed.
            var changed = model.LayoutNode.OffsetChanged;

            if (model.DidInheritColorFromParent && parentChanged) {
                model.UpdateInheritedColor();
            }

            model.ApplyLayoutNode();

            foreach (var child in model.ChildModels) {
                // Hidden children are skipped along with their whole subtrees.
                if (child.TopicNode.IsHidden == false) {
                    changedTopics.AddRange(CollectChangedTopics(child, changed || parentChanged));
                }
            }

            if (changed) {
                changedTopics.Add(model);
            }

            return changedTopics;
        }

        /// <summary>
        /// For each topic it scans every link line of the map, so the cost grows with topics times
        /// link lines; LinkLineChanged is raised once at the end, even when nothing was added.
        /// </summary>
        private void UpdateLinkLinesOfTopics(IEnumerable<TopicNode> topics) {
            foreach (var topic in topics) {
                var connectedLinkLines = _map.LinkLines.Where(
                    l => l.LinkLineData.StartTopicNodeID == topic.Id || l.LinkLineData.EndTopicNodeID == topic.Id);

                foreach (var linkLine in connectedLinkLines) {
                    if (linkLine.IsHidden == false) {
                        _currentLinkLines.Add(linkLine);
                    }
                }
            }

            RaiseLinkLineChanged();
        }

        /// <summary>
        /// Listeners receive the live set, which is cleared right after the event returns, so a
        /// handler must copy its contents if it keeps them.
        /// </summary>
        private void RaiseLinkLineChanged() {
            _linkLineChangedEvent.RaiseEvent(this, new GenericEventArgs<IEnumerable<TopicNode>>(_currentLinkLines));
            _currentLinkLines.Clear();
        }

        /// <summary>
        /// The batch flag keeps ChangeVisibility calls triggered by these writes from scheduling a
        /// layout, and CancelModelUpdate ends the batch without scheduling one.
        /// </summary>
        private void WriteLayoutStates(TopicLayoutNode layout, bool registerUndo = false) {
            BeginModelUpdate();

            try {
                // A using block over null is legal in C#, so with registerUndo true the writes are
                // recorded for undo, and otherwise undo registration is disabled for their
                // duration.
                using (registerUndo ? null : UndoManager.DisableRegistrations(layout.Topic)) {
                    layout.Descendants.ForEach(node => node.WriteLayoutState(_notifyModelAutomatically));
                }
            } finally {
                CancelModelUpdate();
            }
        }

        /// <summary>
        /// Copying the delegate before the null check keeps the null test and the call on the same
        /// handler list.
        /// </summary>
        private void RaiseLayoutChanged(IEnumerable<TopicNodeViewModel> changedTopics, long versionNumber) {
            var temp = _layoutChangedEvent;

            if (temp != null) {
                var args = new LayoutChangedEventArg
                {
                    ChangedTopics = changedTopics,
                    VersionNumber = versionNumber
                };

                temp(this, args);
            }
        }

        /// <summary>
        /// When false, GetMapBackgroundLayers skips the map's background style and returns only the
        /// base colour layer.
        /// </summary>
        public bool RenderBackground {
            get;
            set;
        }

        /// <summary>
        /// Chooses the opaque base colour that every background blend ends on: black when true,
        /// white otherwise.
        /// </summary>
        public bool IsBlackBackground {
            get;
            set;
        }

        #endregion

        #region Private Methods

        private delegate void TopicVisitor(TopicNode topic);

        /// <summary>
        /// Visits the whole map, starting from the root topic.
        /// </summary>
        private void DoForAllTopicNodesAndChildren(TopicVisitor topicMethod) {
            DoForTopicNodesAndChildren(_map.RootTopic, topicMethod);
        }

        /// <summary>
        /// Pre-order: a parent is visited before its children, which
        /// CreateTopicNodeViewModelFromModel needs so that the parent's view model exists when a
        /// child is linked to it.
        /// </summary>
        private void DoForTopicNodesAndChildren(TopicNode model, TopicVisitor topicMethod) {
            topicMethod(model);

            foreach (var child in model.SubTopics) {
                DoForTopicNodesAndChildren(child, topicMethod);
            }
        }

        /// <summary>
        /// Post-order: every child subtree is visited before the topic itself.
        /// </summary>
        private void DoForTopicNodesAndChildrenChildrenFirst(TopicNode model, TopicVisitor topicMethod) {
            foreach (var child in model.SubTopics) {
                DoForTopicNodesAndChildrenChildrenFirst(child, topicMethod);
            }

            topicMethod(model);
        }

        /// <summary>
        /// Visits only visible topics, children before parents, so each child is detached while its
        /// parent's view model still exists.
        /// </summary>
        private void DoForVisibleTopicNodesAndVisibleChildrenChildrenFirst(TopicNode model, TopicVisitor topicMethod) {
            foreach (var child in model.AllVisibleTopicNodesIncludingSelfChildrenFirst) {
                topicMethod(child);
            }
        }

        /// <summary>
        /// Link lines have their own removal handler, so they are ignored here.
        /// </summary>
        private void Map_TopicNodeRemoved(object sender, TopicNodeRemovedEventArgs e) {
            if (e.Topic.IsLinkLine) {
                return;
            }

            // Every visible topic of the removed subtree is passed with the event's parent as the
            // parent of the removed topic.
            DoForVisibleTopicNodesAndVisibleChildrenChildrenFirst(e.Topic, node => TransferProperties(node, e.Parent, false));

            if (_performingTopicStateChangeOperation) {
                // No need to update the map that recalculation inducing operation is currently in progress
                return;
            }

            // Updates slides that showed or contained the removed topic.
            PartlyUpdateLayout(e.Parent, e.Topic);
        }

        /// <summary>
        /// Assigns the new topic a layout group, creates view models for its subtree in one batch,
        /// and then updates slides unless an expand or collapse is in progress.
        /// </summary>
        private void Map_TopicNodeAdded(object sender, GenericEventArgs<TopicNode> e) {
            if (e.Value.IsLinkLine) {
                return;
            }

            // The balancer exists only after Initialize.
            if (_radialLayoutBalancer != null)
            {
                _radialLayoutBalancer.AssignSecondLayoutGroup(e.Value);
            }

            try {
                BeginModelUpdate();
                DoForTopicNodesAndChildren(e.Value, CreateTopicNodeViewModelFromModel);
            } finally {
                EndModelUpdate();
            }

            if (_performingTopicStateChangeOperation) {
                // No need to update the map that recalculation inducing operation is currently in progress
                return;
            }

            // No topic was removed here, so only the slides that show the added topic are
            // refreshed.
            PartlyUpdateLayout(e.Value, null);
        }

        /// <summary>
        /// Reports the link line as removed, then refreshes slides for both end topics, found by id
        /// across the tree; an end that is not found yields null, which PartlyUpdateLayout ignores.
        /// </summary>
        private void Map_LinkLineRemoved(object sender, GenericEventArgs<TopicNode> e) {
            _linkLineRemovedEvent.RaiseEvent(this, new GenericEventArgs<IEnumerable<TopicNode>>(new[] { e.Value }));
            var root = _map.RootTopic.AllTopicNodesIncludingSelf.FirstOrDefault(n => n.Id == e.Value.LinkLineData.StartTopicNodeID);
            PartlyUpdateLayout(root);
            root = _map.RootTopic.AllTopicNodesIncludingSelf.FirstOrDefault(n => n.Id == e.Value.LinkLineData.EndTopicNodeID);
            PartlyUpdateLayout(root);
        }

        private void Map_LinkLineAdded(object sender, GenericEventArgs<TopicNode> e) {
            var hidden = e.Value.IsHidden;

            // A visible link line is queued, and the pass scheduled next sends it with
            // LinkLineChanged even if no topics are queued.
            if (hidden == false) {
                _currentLinkLines.Add(e.Value);
            }

            UpdateLayout(false);

            var root = _map.RootTopic.AllTopicNodesIncludingSelf.FirstOrDefault(n => n.Id == e.Value.LinkLineData.StartTopicNodeID);
            PartlyUpdateLayout(root);

            root = _map.RootTopic.AllTopicNodesIncludingSelf.FirstOrDefault(n => n.Id == e.Value.LinkLineData.EndTopicNodeID);
            PartlyUpdateLayout(root);
        }

        /// <summary>
        /// Called with no argument it covers the whole map; each topic in the subtree either gets a
        /// new view model or is re-queued if it already has one.
        /// </summary>
        private void ExpandSubtree(TopicNode node = null) {
            var rootNode = node;

            if (rootNode == null) {
                rootNode = _map.RootTopic;
            }

            DoForTopicNodesAndChildren(rootNode, CreateTopicNodeViewModelFromModel);
        }

        /// <summary>
        /// Removes view models for (removed topic, parent) pairs: TopicRemoved is raised first
        /// while the view models still exist, then each parent and its children are queued for
        /// layout and each view model is detached from its parent, removed from the dictionary,
        /// unsubscribed and disposed.
        /// </summary>
        private void TransferProperties(IEnumerable<KeyValuePair<TopicNode, TopicNode>> preservedSubtrees, bool voidVisibleTopicsInDictionary) {
            // Create a list containing all topics which shall be removed from the dictionary.

            // Remove those topics from the dictionary and dispose all our TopicNodeViewModels, which
            // will leave us with a dictionary containing only the nodes we want to keep.

            var removedTopics = preservedSubtrees.Where(i => i.Key.IsLinkLine == false && _topicDictionary.ContainsKey(i.Key)).ToArray();

            _topicRemovedEvent.RaiseEvent(
                this,
                new TopicRemoviedEventArg {
                    RemovedTopics = removedTopics.Select(i => i.Key).ToArray(),
                    RemovedForCollapsing = voidVisibleTopicsInDictionary
                });

            foreach (var kvp in removedTopics) {
                var modelToRemove = kvp.Key;
                var parentOfRemoved = kvp.Value;

                var parentModel = GetTopicNodeViewModel(parentOfRemoved);

                if (parentModel != null) {
                    // The parent is queued without an immediate update, because its size or shape
                    // may change once the child is gone.
                    ChangeVisibility(parentModel, false);

                    // The remaining children of an expanded parent are queued as well, since they
                    // are repositioned.
                    if (parentOfRemoved.IsExpanded) {
                        foreach (TopicNode child in parentOfRemoved.SubTopics) {
                            if (_topicDictionary.ContainsKey(child)) {
                                ChangeVisibility(_topicDictionary[child], false);
                            }
                        }
                    }

                    if (modelToRemove.IsBoundary) {
                        parentModel.InvalidateBoundary();
                    }
                }

                // The entry exists, because the filter above kept only topics present in the
                // dictionary.
                var topicViewModelToRemove = _topicDictionary[modelToRemove];

                if (parentModel != null) {
                    parentModel.ChildModels.Remove(topicViewModelToRemove);
                }

                _topicDictionary.Remove(modelToRemove);
                // Handlers are detached before disposal so that the disposed view model cannot
                // call back into this class.
                topicViewModelToRemove.LayoutInvalid -= TopicNodeViewModel_LayoutInvalid;
                topicViewModelToRemove.VisualChanged -= TopicNodeViewModel_VisualChanged;
                topicViewModelToRemove.DoubleClick -= TopicNodeViewModel_DoubleClicked;
                topicViewModelToRemove.Dispose();
            }
        }

        /// <summary>
        /// Convenience overload for a single topic and its parent.
        /// </summary>
        private void TransferProperties(TopicNode node, TopicNode parentOfRemoved, bool voidVisibleTopicsInDictionary) {
            TransferProperties(new[] { new KeyValuePair<TopicNode, TopicNode>(node, parentOfRemoved) }, voidVisibleTopicsInDictionary);
        }

        /// <summary>
        /// Create a new TopicNodeViewModel and link all events properly.
        /// </summary>
        /// <param name="node"></param>
        private void CreateTopicNodeViewModelFromModel(TopicNode node) {
            // A topic that already has a view model is only re-queued; otherwise a new view model
            // is created, added to the dictionary, linked to its parent's view model and
            // subscribed.
            var theTopic = _topicDictionary.ContainsKey(node);

            if (theTopic) {
                var viewModel = _topicDictionary[node];
                ChangeVisibility(viewModel, false);
            } else {
                // Null for the root topic or for a parent without a view model; in that case the
                // new view model is not attached to any parent.
                var parentViewModel = GetTopicNodeViewModel(node.ParentTopicNode);
                var newChild = new TopicNodeViewModel(this, node, parentViewModel, FlowDirection, _notifyModelAutomatically);

                // Added before ChangeVisibility runs, because ChangeVisibility indexes the
                // dictionary by the node.
                _topicDictionary.Add(node, newChild);

                if (parentViewModel != null) {
                    parentViewModel.ChildModels.Add(newChild);
                }

                newChild.LayoutInvalid += TopicNodeViewModel_LayoutInvalid;
                newChild.VisualChanged += TopicNodeViewModel_VisualChanged;
                newChild.DoubleClick += TopicNodeViewModel_DoubleClicked;

                ChangeVisibility(newChild, false);

                // A boundary's shape depends on its parent, so the parent's boundary is
                // invalidated.
                if (node.IsBoundary) {
                    parentViewModel.InvalidateBoundary();
                }
            }
        }

        /// <summary>
        /// A visual change does not queue a layout here; it only refreshes the slides that show the
        /// topic.
        /// </summary>
        private void TopicNodeViewModel_VisualChanged(object sender, EventArgs e) {
            var model = (TopicNodeViewModel)sender;
            PartlyUpdateLayout(model.TopicNode);
        }

        /// <summary>
        /// Fired when user double clicks a topic view model.
        /// </summary>
        private void TopicNodeViewModel_DoubleClicked(object sender, EventArgs e) {
            // For a default-type topic, the subtree under its nearest non-default ancestor, or
            // under the root, is laid out synchronously and committed with undo registration and
            // version 0; for any other topic, its parent is queued for layout.
            var clickedModel = sender as TopicNodeViewModel;

            if (clickedModel.TopicNode.IsDefaultTopicType) {
                var layoutRoot = clickedModel.TopicNode.ParentHierarchy.FirstOrDefault(n => n.IsDefaultTopicType == false);

                if (layoutRoot == null) {
                    layoutRoot = Root.TopicNode;
                }

                // BuildNodeMap creates layout nodes for the subtree, and the root's current
                // content offset is copied in so the recomputed subtree stays where it is.
                var layoutNodes = BackgroundJob.BuildNodeMap(layoutRoot, _topicDictionary);
                var rootLayout = layoutNodes[layoutRoot];
                var clickedLayout = layoutNodes[clickedModel.TopicNode];

                TopicLayoutUtilities.AdjustDefaultTopicLayout(clickedLayout);
                rootLayout.ContentOffset = _topicDictionary[layoutRoot].LayoutNode.ContentOffset;
                BackgroundJob.OffsetChildren(rootLayout);
                // Version 0 marks this local commit, which does not come from a background job.
                CommitLayout(rootLayout, 0, true);

                // The layout root's parent is queued with an immediate update, because the
                // subtree's size may have changed.
                if (layoutRoot.ParentTopicNode != null) {
                    ChangeVisibility(layoutRoot.ParentTopicNode, true);
                }
            } else if (clickedModel.ParentViewModel != null) {
                ChangeVisibility(clickedModel.ParentViewModel, true);
            }

            // Slides are refreshed in both cases.
            PartlyUpdateLayout(clickedModel.TopicNode);
        }

        /// <summary>
        /// Queues the topic, and updates slides unless the change came from expanding or
        /// collapsing, which RootTopic_IsExpandedChanged already handles.
        /// </summary>
        private void TopicNodeViewModel_LayoutInvalid(object sender, EventArgs e) {
            var model = (TopicNodeViewModel)sender;
            ChangeVisibility(model);

            if (model.TopicShapeModel.ChangingReason != ModelChangingReason.ExpandedOrCollapsed) {
                PartlyUpdateLayout(model.TopicNode);
            }
        }

        private void ChangeVisibility(TopicNodeViewModel node, bool updateImmediately = true) {
            var model = node.TopicNode;
            ChangeVisibility(model, updateImmediately);
        }

        /// <summary>
        /// Queues a topic once and, outside a batch, schedules a layout. The node must have a view
        /// model, because the dictionary indexer throws otherwise.
        /// </summary>
        private void ChangeVisibility(TopicNode node, bool updateImmediately = true) {
            var changed = _topicsInNeedOfInitialPositioning.Contains(node) == false;

            if (changed) {
                _topicsInNeedOfInitialPositioning.Add(node);
            }

            var viewModel = _topicDictionary[node];
            // An immediate update needs both the caller's request and the shape model's
            // UpdateImmediately flag.
            var updateNow = viewModel.TopicShapeModel.UpdateImmediately && updateImmediately;

            if (updateNow) {
                SchedulePartlyUpdate(viewModel);
            }

            // Outside a batch a pass is scheduled now; an immediate update uses the smooth,
            // delayed path, so the quick partial update can run first.
            if (_processingTopicStateChangeOperation == false) {
                UpdateLayout(updateNow);
            }
        }

        /// <summary>
        /// Runs a zero-displacement partial update on the next dispatcher turn so the topic's
        /// subtree is redrawn before the full pass finishes.
        /// </summary>
        private void SchedulePartlyUpdate(TopicNodeViewModel model) {
            if (_isLayoutPending) {
                return;
            }

            _isLayoutPending = true;

            Dispatcher.BeginInvoke(
                new Action(
                    () => {
                        _isLayoutPending = false;

                        // Checked when the callback runs, since the topic may have been collapsed
                        // after it was scheduled.
                        if (model.TopicNode.IsHidden) {
                            return;
                        }

                        PartlyUpdateLayout(model, new Vector(0, 0));
                    }));
        }

        /// <summary>
        /// Shifts the topic's layout node by the given offset, collects the view models in its
        /// subtree whose offset changed, moves the topic's boundary by the same offset, raises
        /// LayoutChanged with PartlyUpdateRoot set and no version, and refreshes connected link
        /// lines. The topic's layout node must not be null.
        /// </summary>
        public void PartlyUpdateLayout(TopicNodeViewModel model, Vector offset) {
            model.LayoutNode.ApplyDisplacement(offset);

            var changedTopics = new List<TopicNodeViewModel>();

            // Topics in the subtree without a view model, such as hidden ones, are skipped.
            DoForTopicNodesAndChildren(
                model.TopicNode,
                node => {
                    if (_topicDictionary.ContainsKey(node) == false) {
                        return;
                    }

                    var viewModel = _topicDictionary[node];

                    if (viewModel.LayoutNode != null && viewModel.LayoutNode.OffsetChanged) {
                        changedTopics.Add(viewModel);
                    }
                });

            // The boundary is a separate topic, so its content offset is shifted explicitly to
            // keep it around the moved subtree.
            if (model.TopicNode.Boundary != null) {
                _topicDictionary[model.TopicNode.Boundary].LayoutNode.ContentOffset += offset;
            }

            _layoutChangedEvent.RaiseEvent(
                this,
                new LayoutChangedEventArg
                {
                    PartlyUpdateRoot = model.TopicNode,
                    ChangedTopics = changedTopics
                });

            UpdateLinkLinesOfTopics(changedTopics.Select(t => t.TopicNode));
        }

        /// <summary>
        /// Recomputes the collapsed-topic ids of the slide being edited, but only when the toggled
        /// topic is, or lies under, one of that slide's top-level topics.
        /// </summary>
        private void OnTopicExpandedChanged(TopicNode node) {
            var editingSlide = _map.Document.View.CurrentEditingSlide;

            if (editingSlide == null) {
                return;
            }

            var slideTopics = _map.RootTopic.AllTopicNodesIncludingSelf
                .Where(n => _map.Document.View.CurrentEditingSlide.TopicNodeIds.Contains(n.Id));

            // A top-level slide topic has no ancestor that is also on the slide. Example: slide
            // topics A and B with B a child of A gives just A.
            var topLevelTopics = slideTopics
                .Where(t => t.ParentHierarchy.FirstOrDefault(p => slideTopics.Contains(p)) == null);

            // A toggled topic outside every top-level slide subtree leaves the slide unchanged.
            if (topLevelTopics.FirstOrDefault(t => t == node || node.ParentHierarchy.Contains(t)) == null) {
                return;
            }

            var collapsedIds = new List<string>();

            foreach (var topic in topLevelTopics) {
                GetCollapseChilderenID(topic, collapsedIds);
            }

            _map.Document.View.CurrentEditingSlide.CollapsedTopicIds = collapsedIds.Distinct().ToArray();
        }

        /// <summary>
        /// Does nothing without auto update or without a topic; otherwise it refreshes every slide
        /// that shows the topic, and a removed topic is pruned from slides now or, during a move,
        /// deferred.
        /// </summary>
        private void PartlyUpdateLayout(TopicNode node, TopicNode removedTopic = null) {
            if (_notifyModelAutomatically == false || node == null) {
                return;
            }

            // The query is lazy and runs inside the loop below; IsSlideAffected may fill each
            // slide's IdsForTopicNodesInSlide on first use.
            var dirtySlides = _map.Document.PresentationSlides.Where(s => IsSlideAffected(s, node, removedTopic));

            foreach (var dirtySlide in dirtySlides) {
                dirtySlide.UpdateSlide();
            }

            if (removedTopic != null) {
                // Slides are not pruned during undo or redo; without an undo manager they are
                // always pruned.
                if ((_map.UndoManager != null && _map.UndoManager.IsUndoingOrRedoing) == false) {
                    if (IsInMovingTopicOperation) {
                        _invalidSlides.Add(removedTopic);
                    } else {
                        RemoveTopicsFromSlides(new[] { removedTopic });
                    }
                }
            }
        }

        /// <summary>
        /// Rules in order: the welcome screen is never affected; for a removal, a slide listing the
        /// removed topic is affected and one that collapses the topic is not; otherwise a slide is
        /// affected if it includes the topic or an ancestor of it, unless an ancestor is collapsed
        /// on that slide.
        /// </summary>
        private bool IsSlideAffected(PresentationSlide slide, TopicNode topic, TopicNode removedTopic) {
            if (slide == _map.Document.WelcomeScreenSlide) {
                return false;
            }

            if (removedTopic != null) {
                if (slide.TopicNodeIds.Contains(removedTopic.Id)) {
                    return true;
                }

                if (slide.CollapsedTopicIds.Contains(topic.Id)) {
                    return false;
                }
            }

            // The expanded topic list is computed once per slide and cached; nothing here clears
            // the cache.
            if (slide.IdsForTopicNodesInSlide == null) {
                var slideTopics = new List<TopicNode>();

                foreach (var id in slide.TopicNodeIds) {
                    // Ids that no longer match a topic in the tree are skipped.
                    var slideTopic = topic.Map.RootTopic.AllTopicNodesIncludingSelf.FirstOrDefault(t => t.Id == id);

                    if (slideTopic != null) {
                        slideTopics.Add(slideTopic);
                    }
                }

                var selectedTopics = CalculateSelectedTopics(slideTopics, false, slide.CollapsedTopicIds);
                slide.IdsForTopicNodesInSlide = selectedTopics.Select(t => t.Id).ToArray();
            }

            var ancestorIds = topic.ParentHierarchy.Select(t => t.Id).ToArray();

            if (slide.IdsForTopicNodesInSlide.Contains(topic.Id)) {
                return true;
            }

            // FirstOrDefault over strings returns null when no ancestor id is collapsed on the
            // slide.
            if (slide.CollapsedTopicIds.FirstOrDefault(id => ancestorIds.Contains(id)) != null) {
                return false;
            }

            return slide.IdsForTopicNodesInSlide.FirstOrDefault(id => ancestorIds.Contains(id)) != null;
        }

        /// <summary>
        /// Keeps only the nodes that have no ancestor in the same set. Example: {A, B, C} with B a
        /// child of A gives {A, C}; the result is lazy and re-reads the input each time it is
        /// enumerated.
        /// </summary>
        public IEnumerable<TopicNode> GetTopLevelNodes(IEnumerable<TopicNode> nodes)
        {
            return nodes.Where(n => n.ParentHierarchy.FirstOrDefault(nodes.Contains) == null);
        }

        /// <summary>
        /// Descends through expanded topics and records the first collapsed topic on each path
        /// without going below it. Example: A is expanded with children B, which is collapsed, and
        /// C, which is expanded with a collapsed child D; the result is [B, D].
        /// </summary>
        public void GetCollapseChilderenID(TopicNode node, List<string> ids)
        {

            if (node.IsExpanded == false)
            {
                ids.Add(node.Id);
                return;
            }
            foreach (var child in node.SubTopics)
            {
                GetCollapseChilderenID(child, ids);
            }
        }

        /// <summary>
        /// Only topics whose id no longer exists in the tree are handled, so a topic that was moved
        /// and is still present stays on its slides. Slides whose only topic is the removed one are
        /// deleted, other slides drop its id, collapsed lists drop it, and every slide that listed
        /// it is refreshed.
        /// </summary>
        private void RemoveTopicsFromSlides(IEnumerable<TopicNode> nodes) {
            nodes = nodes.Where(n => _map.RootTopic.AllTopicNodesIncludingSelf.FirstOrDefault(t => t.Id == n.Id) == null);

            foreach (var node in nodes) {
                var emptySlides = new List<PresentationSlide>();
                // Materialized, because the slide collection is modified below while these slides
                // are still needed.
                var dirty = _map.Document.PresentationSlides.Where(s => s.TopicNodeIds.Contains(node.Id)).ToArray();

                foreach (var s in dirty) {
                    // A slide with this topic as its only entry would be left empty, so it is
                    // removed instead of trimmed.
                    if (s.TopicNodeIds.Count() == 1) {
                        emptySlides.Add(s);
                    } else {
                        s.TopicNodeIds = s.TopicNodeIds.Where(id => id != node.Id).ToArray();
                    }
                }

                foreach (var s in emptySlides) {
                    _map.Document.PresentationSlides.Remove(s);
                }

                foreach (var s in _map.Document.PresentationSlides.Where(s => s.CollapsedTopicIds.Contains(node.Id))) {
                    if (s.CollapsedTopicIds != null) {
                        s.CollapsedTopicIds = s.CollapsedTopicIds.Where(id => id != node.Id).ToArray();
                    }
                }

                // Deleted slides are refreshed too, because they are part of the list captured
                // above.
                foreach (var s in dirty) {
                    s.UpdateSlide();
                }
            }
        }

        /// <summary>
        /// Set by callers around a move; while it is true, removed topics are collected and not
        /// pruned until CheckSlidesForRemovedTopics.
        /// </summary>
        public bool IsInMovingTopicOperation {
            get { return _isInMovingTopicOperation; }
            set { _isInMovingTopicOperation = value; }
        }

        /// <summary>
        /// Topics that reappeared in the tree after the move are filtered out by
        /// RemoveTopicsFromSlides, so only the truly deleted ones leave their slides.
        /// </summary>
        public void CheckSlidesForRemovedTopics() {
            RemoveTopicsFromSlides(_invalidSlides);
            _invalidSlides.Clear();
        }

        /// <summary>
        /// Expands a selection into the full set of topics it covers, optionally adding the
        /// boundaries of every ancestor; Distinct removes the duplicates produced when subtrees
        /// overlap.
        /// </summary>
        public TopicNode[] CalculateSelectedTopics(
            IEnumerable<TopicNode> selection,
            bool automaticallyIncludeBoundary = false,
            IEnumerable<string> collapsedTopicIds = null) {
            var selectedTopics = new List<TopicNode>();

            foreach (var node in selection) {
                // A topic already added through an ancestor's subtree is not expanded again.
                if (selectedTopics.Contains(node)) {
                    continue;
                }

                SelectChildernInclusiveCollapsed(node, selection, automaticallyIncludeBoundary, ref selectedTopics, collapsedTopicIds);
            }

            if (automaticallyIncludeBoundary) {
                foreach (var node in selection) {
                    // Any ancestor with a boundary child contributes all of its boundary children.
                    var boundaryTopics = node.ParentHierarchy
                        .Where(n => n.SubTopics.FirstOrDefault(sn => sn.IsBoundary) != null);

                    foreach (var boundaryTopic in boundaryTopics) {
                        selectedTopics.AddRange(boundaryTopic.SubTopics.Where(n => n.IsBoundary));
                    }
                }
            }

            return selectedTopics
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// A selected topic with a selected descendant that is neither floating nor a shape adds
        /// only itself, since that descendant is expanded on its own; otherwise the topic adds its
        /// visible subtree, cut at collapsed ids when they are given. Example: selection {A, B}
        /// with B under A adds A alone, then B's subtree.
        /// </summary>
        private void SelectChildernInclusiveCollapsed(
            TopicNode node,
            IEnumerable<TopicNode> selection,
            bool automaticallyIncludeBoundary,
            ref List<TopicNode> result,
            IEnumerable<string> collapsedTopicIds) {

            var nodeIsChosen = selection.Contains(node);

            if (nodeIsChosen) {
                var selectedDescendant = selection.FirstOrDefault(
                    n => n.ParentHierarchy.Contains(node) && n.IsFloatingTopic == false && n.IsShape == false);

                if (selectedDescendant != null) {
                    result.Add(node);
                } else if (collapsedTopicIds == null) {
                    result.AddRange(node.AllVisibleTopicNodesIncludingSelf);
                } else {
                    result.AddRange(GetSelectCollapsed(node, collapsedTopicIds));
                }

                // A selected link line is added even when the subtree step did not include it.
                if (node.IsLinkLine && result.Contains(node) == false)
                {
                    result.Add(node);
                }
            }

            // A boundary pulls in its parent's visible subtree when boundaries are included
            // automatically.
            if (node.IsBoundary) {
                if (automaticallyIncludeBoundary) {
                    result.AddRange(node.ParentTopicNode.AllVisibleTopicNodesIncludingSelf);
                }
            }
        }

        /// <summary>
        /// Lazy pre-order walk over Children that yields a collapsed topic itself but not its
        /// descendants.
        /// </summary>
        private IEnumerable<TopicNode> GetSelectCollapsed(TopicNode topic, IEnumerable<string> collapsedIds) {
            yield return topic;

            if (collapsedIds.Contains(topic.Id)) {
                yield break;
            }

            foreach (var childTopic in topic.Children) {
                foreach (var linkedTopic in GetSelectCollapsed(childTopic, collapsedIds)) {
                    yield return linkedTopic;
                }
            }
        }

        /// <summary>
        /// Only the map event handlers are removed; the map must still exist with a root topic,
        /// because EndModelObservation reads both.
        /// </summary>
        public void Dispose() {
            EndModelObservation();
        }

        /// <summary>
        /// Calculates the average background color of a topic displayed
        /// with the current map's parameters.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="backgroundColorIncludingSelf"></param>
        /// <param name="backgroundColorExcludingSelf"></param>
        public void CalculateAverageBackgroundColor(TopicNodeViewModel model, out Color backgroundColorIncludingSelf, out Color backgroundColorExcludingSelf) {
            // Layers run from top to bottom: the topic's own fill, then its enclosing boundary's
            // layers, then the map background; the colour excluding self drops the layers whose
            // Source is this model, which leaves what lies behind the topic.
            var layers = GetFillLayers(model).ToArray();
            backgroundColorIncludingSelf = GetAverageColor(layers);

            backgroundColorExcludingSelf = GetAverageColor(
                layers
                    .Where(l => l.Source != model)
                    .ToArray()
                );
        }

        /// <summary>
        /// Returns a colour that contrasts with the blended map background, not the background
        /// itself, and falls back to black without a map or colour set.
        /// </summary>
        internal Color GetBackgroundColor() {
            var map = _map;

            if (map == null) {
                return Colors.Black;
            }

            var colorSet = _map.ColorSet;

            if (colorSet == null) {
                return Colors.Black;
            }

            var averageColor = GetAverageColor(GetMapBackgroundLayers().ToArray());

            return _map.ColorSet.GetColorInContrastTo(averageColor);
        }

        /// <summary>
        /// Yields the background style's layers only when RenderBackground is set and a style
        /// exists, and always ends with an opaque base layer.
        /// </summary>
        public IEnumerable<FillLayer> GetMapBackgroundLayers() {
            if (RenderBackground) {
                var backgroundStyle = _map.BackgroundStyle;

                if (backgroundStyle != null) {
                    foreach (var fillLayer in GetLayersOfFillStyle(null, _map.ColorSet, _map.BackgroundStyle)) {
                        yield return fillLayer;
                    }
                }
            }

            yield return new FillLayer(IsBlackBackground ? Colors.Black : Colors.White, 1, this);
        }

        #endregion

        #region Calculation Methods

        /// <summary>
        /// Gets the average color of a list of fill layers.
        /// </summary>
        /// <param name="layers">The layers.</param>
        /// <returns></returns>
        public Color GetAverageColor(FillLayer[] layers) {
            // An empty list yields white.
            if (layers.IsEmpty()) {
                return Colors.White;
            }

            double red = 0;
            double green = 0;
            double blue = 0;

            // The last layer is the bottom one, so the list is blended in reverse with the over
            // operator on linear ScRGB values, starting from black. Example: an opaque white base
            // under red at alpha 0.5 gives red 1·0.5+1·0.5=1 and green and blue 0+1·0.5=0.5, so
            // (1, 0.5, 0.5).
            foreach (var fill in Enumerable.Reverse(layers)) {
                var color = fill.Color;
                // The effective alpha combines the colour's own alpha, the layer opacity and the
                // share of the area it covers.
                var alpha = color.ScA * fill.Opacity * fill.Coverage;

                // A fully transparent layer would leave the sum unchanged, so it is skipped.
                if (alpha == 0) {
                    continue;
                }

                red = color.ScR * alpha + red * (1 - alpha);
                green = color.ScG * alpha + green * (1 - alpha);
                blue = color.ScB * alpha + blue * (1 - alpha);
            }

            // The result is always fully opaque.
            return Color.FromScRgb(1, (float)red, (float)green, (float)blue);
        }

        /// <summary>
        /// Yields a topic's layers from top to bottom: its own fill, then the layers of its
        /// enclosing boundary found recursively, and the map background only when no boundary
        /// encloses it.
        /// </summary>
        private IEnumerable<FillLayer> GetFillLayers(TopicNodeViewModel viewModel) {
            if (viewModel == null) {
                yield break;
            }

            if (viewModel.TopicNode == null || viewModel.TopicNode.Map == null) {
                yield break;
            }

            var topic = viewModel.TopicNode;
            var map = topic.Map;
            var colorSet = map.ColorSet;
            var fillStyle = topic.View.TopicNodeStyle.FillStyle;

            // Line and underline shapes draw no fill, although a boundary topic with a fill still
            // contributes its fill layer below.
            var drawsFill = topic.View.TopicNodeStyle.ShapeStyle.ShapeType.IsEqualToAny(new[] { ShapeType.Line, ShapeType.Underline }) == false
                && fillStyle.DrawsFill;

            if (drawsFill || (topic.IsBoundary && fillStyle.DrawsFill)) {
                foreach (var fillLayer in GetLayersOfFillStyle(viewModel, colorSet, fillStyle)) {
                    yield return fillLayer;
                }
            }

            var inheritsBoundary = false;

            // The owner is needed to find the boundary's view model; without one, the boundary is
            // skipped and the map background is used.
            if (viewModel.Owner != null) {
                var boundaryTopic = topic.EnclosingBoundary;

                if (boundaryTopic != null) {
                    inheritsBoundary = true;

                    var boundaryViewModel = viewModel.Owner.GetTopicNodeViewModel(boundaryTopic);

                    if (boundaryViewModel != null) {
                        foreach (var boundaryLayer in GetFillLayers(boundaryViewModel)) {
                            yield return boundaryLayer;
                        }
                    }
                }
            }

            // With an enclosing boundary, the background already arrives through the boundary's
            // own recursion, so it is not added twice.
            if (inheritsBoundary || map == null) {
                yield break;
            }

            foreach (var backgroundLayer in GetMapBackgroundLayers()) {
                yield return backgroundLayer;
            }
        }

        /// <summary>
        /// A texture is yielded before the solid or gradient layer, so it counts as lying on top of
        /// that fill when GetAverageColor blends the list in reverse.
        /// </summary>
        private static IEnumerable<FillLayer> GetLayersOfFillStyle(TopicNodeViewModel model, ColorSet colorSet, FillStyle fill) {
            if (fill.HasTextureImage) {
                var opacity = fill.TextureImage.Opacity;

                if (opacity > 0) {
                    var averageImageColorAndCoverage = fill.TextureImage.AverageImageColorAndCoverage;
                    var coverage = averageImageColorAndCoverage.Item2;

                    yield return
                        new FillLayer(
                            averageImageColorAndCoverage.Item1,
                                       fill.TextureImage.Opacity, model, coverage);
                }
            }

            if (fill.FillMode == FillMode.SolidColor) {
                // For a topic, the view model's own fill colour replaces the colour-set colour;
                // for the map background, where the model is null, the colour set decides.
                var solidColor = fill.SolidFillColor.Color.GetColor(colorSet);

                if (model != null) {
                    solidColor = model.GetFillColor();
                }

                // A fully transparent solid fill adds no layer.
                if (solidColor.ScA > 0) {
                    yield return new FillLayer(solidColor, 1, model);
                }
            } else if (fill.FillMode.IsEqualToAny(new[] { FillMode.AdvancedGradient, FillMode.SimpleGradient })) {
                // A simple gradient is converted to an advanced one so both are averaged the same
                // way.
                if (fill.FillMode == FillMode.SimpleGradient) {
                    yield return
                        new FillLayer(
                            GetColorForAdvancedGradientFill(
                                fill.SimpleGradientFill.ToAdvancedGradientFill(),
                                colorSet),
                            1, model);
                } else if (fill.FillMode == FillMode.AdvancedGradient) {
                    yield return
                        new FillLayer(
                            GetColorForAdvancedGradientFill(fill.AdvancedGradientFill, colorSet),
                            1, model);
                }
            }
        }

        /// <summary>
        /// Gets the average color of an advanced gradient fill given colorset.
        /// Transparency is fully taken into consideration.
        /// </summary>
        /// <param name="fill">The fill.</param>
        /// <param name="colorSet">The color set.</param>
        /// <returns></returns>
        private static Color GetColorForAdvancedGradientFill(AdvancedGradientFill fill, ColorSet colorSet) {
            // Weights each sorted stop by the stretch of the gradient that is nearer to it than to
            // its neighbours; for locations within 0 to 1 the weights sum to 1. Example: red at 0
            // and blue at 1 get 0.5 each, giving (0.5, 0, 0.5); stops at 0.2 and 0.6 get 0.4 and
            // 0.6. A null fill is transparent.
            if (fill == null) {
                return Colors.Transparent;
            }

            double red = 0;
            double green = 0;
            double blue = 0;
            double alpha = 0;

            var colorStops = fill
                .ColorStops
                .OrderBy(cs => cs.Location)
                .ToArray();

            // A single stop has no neighbours to weigh against, so its colour is returned
            // directly.
            if (colorStops.Length == 1) {
                return colorStops.First().Color.GetColor(colorSet);
            }

            for (var i = 0; i < colorStops.Length; i++) {
                var colorStop = colorStops[i];

                ColorStop previous;
                ColorStop next;
                double ratio;

                if (i == 0) {
                    next = colorStops[i + 1];
                    // The first stop covers everything from 0 up to the midpoint with its next
                    // stop.
                    ratio = colorStop.Location + ((next.Location - colorStop.Location) * 0.5f);
                } else if (i == colorStops.Length - 1) {
                    previous = colorStops[i - 1];
                    // The last stop covers everything from the midpoint with its previous stop up
                    // to 1.
                    ratio = (1 - colorStop.Location) + ((colorStop.Location - previous.Location) * 0.5f);
                } else {
                    previous = colorStops[i - 1];
                    next = colorStops[i + 1];

                    var previousWeight = previous.Location + ((colorStop.Location - previous.Location) * 0.5f);
                    var nextWeight = colorStop.Location + ((next.Location - colorStop.Location) * 0.5f);
                    // A middle stop covers the span between the midpoints with its two neighbours.
                    ratio = nextWeight - previousWeight;
                }

                var solidFill = colorStop.Color.GetColor(colorSet);

                red += solidFill.ScR * ratio;
                green += solidFill.ScG * ratio;
                blue += solidFill.ScB * ratio;
                alpha += solidFill.ScA * ratio;
            }

            // Alpha is averaged like the colour channels, so transparent stops lower the result's
            // opacity; with no stops at all the result is transparent black.
            return Color.FromScRgb((float)alpha, (float)red, (float)green, (float)blue);
        }

        #endregion

        #region FillObject Class

        /// <summary>
        /// One input to the colour blend: a colour with opacity and coverage, plus the object that
        /// produced it, which CalculateAverageBackgroundColor uses to exclude a topic's own layers.
        /// </summary>
        public class FillLayer {
            public FillLayer(Color color, double opacity, object source, double coverage = 1) {
                Color = color;
                Opacity = opacity;
                Source = source;
                Coverage = coverage;
            }

            public Color Color {
                get;
                set;
            }

            public double Opacity {
                get;
                set;
            }

            public double Coverage {
                get;
                set;
            }

            public object Source {
                get;
                private set;
            }
        }

        #endregion
    }
}
