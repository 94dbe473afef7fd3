/*
 * Hosts the interactive map inside a user control. It creates a MapVisual for the Map property and
 * wires into it the mouse, keyboard, zoom, selection, editing, theme, link-line, context-menu,
 * presentation, search and thumbnail behavior. Setting Map runs OnMapChanged, then SetMapVisual
 * and AttachMapVisual, which hook visual and tree events before the root topic is selected and
 * centered. Selection is held in SelectedNodesList and kept in step with each node's IsSelected
 * flag through Map_PreviewIsSelectedChanged and UpdateSelectedNodesStatusWithCurrentSelectionList,
 * with IsInSelectionChange used as a reentrancy guard that also raises SelectedNodesChanged. Work
 * that needs final geometry waits for MapVisual.CheckAndExecuteAfterLayoutFinished or the
 * Dispatcher, and work requested before the control is loaded is parked in _onLoadedAction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Artefact.Animation;
using MineTro.Common;
using MineTro.Controller;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using MineTro.Gui.Controls;
using MineTro.Gui.LinkLines;
using MineTro.Gui.View.NodeParts;
using MineTro.Gui.ViewModel.NodeParts;
using MineTro.Search;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Wpf;
using MineTro.Wpf.DragAndDrop;
using MineTro.Wpf.Gestures;
using Equations = MineTro.Wpf.Animation.Equations;
using FlexibleLine = MineTro.Gui.Controls.FlexibleLine.FlexibleLine;
using Point = System.Windows.Point;

namespace MineTro.Gui.View
{
    public partial class MapView : UserControl, INotifyPropertyChanged, IUIProvider
    {
        #region Fields

        /// <summary>
        /// Default duration in seconds for MakeVisible; also used when a deferred MakeVisible is
        /// replayed from the Loaded event.
        /// </summary>
        private const double MAKE_VISIBLE_ANIMATION_DURATION = 0.30;
        /// <summary>
        /// Duration in seconds of the viewport move that DoFocusOnTopic starts through
        /// MapVisual.MakeVisible.
        /// </summary>
        private const double CenterInViewAnimationDuration = 0.7;
        /// <summary>
        /// A factor of 1 means 100 percent, because SetZoom divides the percent parameter by 100
        /// before assigning ZoomFactor.
        /// </summary>
        private const double DefaultZoomFactor = 1d;

        /// <summary>
        /// Upper limit for the longer side of the thumbnail before DPI scaling; GetThumbnailImage
        /// only scales content down to it, never up.
        /// </summary>
        public const int MAP_THUMBNAIL_MAX_SIZE = 1024;

        /// <summary>
        /// Created on the first EnterLinkLineMode and reused afterwards; its ExitEvent is the path
        /// that ends link-line mode through LeaveLinkLineMode.
        /// </summary>
        private LinkLineTip _linkLineTip;
        /// <summary>
        /// True from EnterLinkLineMode until LeaveLinkLineMode; InsertLinkLine toggles on it and
        /// reports it as the command's checked state.
        /// </summary>
        private bool _isInEditingLinkLineMode;
        /// <summary>
        /// Selection saved when link-line mode starts, because EnterLinkLineMode then clears the
        /// selection; ExitLinkLineMode restores it and LeaveLinkLineMode drops it.
        /// </summary>
        private TopicNode[] _linkLineSourceNodes;

        /// <summary>
        /// Set in OnContextMenuOpening when keyboard focus lies inside a topic visual, and cleared
        /// again in ContextMenu_Closed.
        /// </summary>
        private TopicNodeVisual _contextMenuTopicVisual;
        private IInputElement _contextMenuFocusedElement;
        /// <summary>
        /// Static like the cached menus: it lists the items that AddGuiCommandMenuItems inserted
        /// into the shared export menu, so the next call on any view can take them out again.
        /// </summary>
        private static readonly List<object> _addedMenuItems = new List<object>();
        /// <summary>
        /// The three menus are loaded once from application resources and shared by every MapView
        /// instance.
        /// </summary>
        private static ContextMenu _contextMenuExport;
        private static ContextMenu _contextMenuNewValue;
        private static ContextMenu _contextMenuLinkLine;
        private RichTextEditCommandPopup _richTextEditPopup;

        /// <summary>
        /// Recorded on MouseDown in MapVisual coordinates; the left-button-up handler compares
        /// against it to tell a click from a drag.
        /// </summary>
        private Point _mouseDownPosition;
        /// <summary>
        /// Restarted on each left press and polled every 50 ms; it stops and unsubscribes itself
        /// once the left button reads as released.
        /// </summary>
        private readonly DispatcherTimer _longPressTimer = new DispatcherTimer();
        /// <summary>
        /// Reset on each left press and set by the timer once it sees the button released; in slide
        /// presentation a true value stops the next left-button-up from advancing the slide.
        /// </summary>
        private bool _mouseReleaseObserved;

        /// <summary>
        /// Number of open LayoutSuspensionScope objects; while it is above zero ScrollToSelection
        /// does nothing, so nested scopes are allowed.
        /// </summary>
        private int _layoutSuspensionCount;
        private bool _isInSelectionChange;
        /// <summary>
        /// True while a rectangle drag is still previewing; it stops the IsInSelectionChange setter
        /// from raising SelectedNodesChanged for intermediate rectangles.
        /// </summary>
        private bool _isPreviewingSelection;
        /// <summary>
        /// Selection captured when a rectangle drag starts; with Shift held those nodes stay
        /// selected even when the rectangle leaves them.
        /// </summary>
        private TopicNode[] _selectionAtStart;
        /// <summary>
        /// Selection as of the last finished change. Ctrl-rectangle toggles against it, and it
        /// starts as an empty array rather than null so Except and Contains work before the first
        /// selection.
        /// </summary>
        private TopicNode[] _committedSelection = new TopicNode[0];

        /// <summary>
        /// Created lazily through UndoHistory; holds actions that re-present earlier node sets and
        /// is cleared whenever IsPresentationMode changes.
        /// </summary>
        private UndoManager _presentationUndoManager;
        /// <summary>
        /// Lets _onLoadedAction run only on the first Loaded event.
        /// </summary>
        private bool _isFirstLoad = true;
        private TopicNodeDragAndDropAdvisor _dragAndDropAdvisor;
        /// <summary>
        /// Holds one pending action; a later DoMakeVisible or CenterInView call made before the
        /// control is loaded replaces an earlier one.
        /// </summary>
        private Action _onLoadedAction;

        #endregion Fields

        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="IsPresentationMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPresentationModeProperty = DependencyProperty.Register
            ("IsPresentationMode", typeof(bool), typeof(MapView), new PropertyMetadata(false, OnIsPresentationModeChangedCallback));

        /// <summary>
        /// Identifies the <see cref="PresentationMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PresentationModeProperty = DependencyProperty.Register
            ("PresentationMode", typeof(PresentationMode), typeof(MapView), new PropertyMetadata(PresentationMode.Edit, (d, e) => ((MapView)d).OnPresentationModeChanged()));

        /// <summary>
        /// Displayed model, of class Map.
        /// </summary>
        public static readonly DependencyProperty MapProperty = DependencyProperty.Register
                    ("Map", typeof(Map), typeof(MapView),
                     new PropertyMetadata(null, OnMapChangedCallback));

        #endregion Dependency Properties

        #region Construction

        /// <summary>
        /// Uses background layout, which every MapVisual created by OnMapChanged inherits.
        /// </summary>
        public MapView() : this(true) { }

        public MapView(bool executingLayoutInBackground)
        {
            // Set before InitializeComponent and never changed, because OnMapChanged passes it to
            // each new MapVisual.
            ExecutingLayoutInBackground = executingLayoutInBackground;

            InitializeComponent();
            // Makes XAML bindings resolve against this control's own properties.
            DataContext = this;
            this.Loaded += MapView_Loaded;

            // The list must exist before any Map is assigned, because the selection handlers
            // attached to the MapVisual add to and remove from it.
            SelectedNodesList = new NMList<TopicNode>();
            SelectedNodesList.ListChanged += SelectedNodesList_ListChanged;

            CommandBindings.Add
                (new CommandBinding(ApplicationCommands.SelectAll,
                                    SelectAllExecuted));

            CommandBindings.Add(new CommandBinding(GuiCommands.SetZoom, SetZoom_CmdExecuted, SetZoom_CmdCanExecute));
            CommandBindings.Add
                (new CommandBinding(NavigationCommands.IncreaseZoom,
                                    IncreaseZoom_CmdExecuted));
            CommandBindings.Add
                (new CommandBinding(NavigationCommands.DecreaseZoom,
                                    DecreaseZoom_CmdExecuted));
            CommandBindings.Add(new CommandBinding(GuiCommands.FocusTopic, FocusTopic_CmdExecuted, FocusTopic_CmdCanExecute));
            CommandBindings.Add(new CommandBinding(GuiCommands.CollapseMap, CollapseMap_CmdExecuted));
            // Viewer builds get only the selection, zoom, focus and collapse bindings; editing,
            // drag and drop, plugin drop and theme commands are bound only outside viewer mode.
            if (!Context.Instance.IsViewer)
            {
                AddEditCommandBindings();
                EnableDragDropAdvisor();

                new PluginDropAdvisor(this);
                CommandBindings.Add(new CommandBinding(GuiCommands.ApplyTheme, ApplyTheme_CmdExecuted, ApplyTheme_CmdCanExecute));
                CommandBindings.Add(new CommandBinding(GuiCommands.ResetToTheme, ResetToTheme_CmdExecuted));
                CommandBindings.Add(new CommandBinding(GuiCommands.SetColorSet, SetColorSet_CmdExecuted, SetColorSet_CmdCanExecute));
                CommandBindings.Add(new CommandBinding(GuiCommands.SetFontSet, SetFontSet_CmdExecuted, SetFontSet_CmdCanExecute));
            }
        }

        private void MapView_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the first Loaded event runs the pending action, and the action is cleared after
            // it has run.
            if (_isFirstLoad)
            {
                _isFirstLoad = false;

                if (_onLoadedAction != null)
                {
                    _onLoadedAction();
                    _onLoadedAction = null;
                }
            }
        }

        #endregion Construction

        #region Properties

        /// <summary>
        /// View holding this MapView.
        /// </summary>
        internal DocumentView Document { get; set; }

        /// <summary>
        /// The map that is displayed.
        /// </summary>
        public Map Map
        {
            get { return (Map)GetValue(MapProperty); }
            set { SetValue(MapProperty, value); }
        }

        /// <summary>
        /// Replaced on every Map change by SetMapVisual and null while Map is null; many members
        /// read it without checking.
        /// </summary>
        public MapVisual MapVisual { get; private set; }

        /// <summary>
        /// Root node of the MapVisual.
        /// </summary>
        private TopicNode RootTopic
        {
            get
            {
                // Null-safe so that CanExecute handlers and the selection sync can run before any
                // map is shown.
                if (MapVisual == null)
                    return null;

                return MapVisual.RootTopic;
            }
        }

        /// <summary>
        /// Recreated for each MapVisual in AttachMapVisual and set to null in DisposeMapVisual.
        /// </summary>
        internal RectangleSelection RectangleSelection { get; private set; }

        /// <summary>
        /// Ordered list of selected nodes; its last element is the anchor for arrow-key navigation
        /// and for ScrollToSelectionAfterLayout.
        /// </summary>
        private NMList<TopicNode> SelectedNodesList { get; set; }

        /// <summary>
        /// Assigned in AttachMapVisual; the ZoomFactor setter goes through it, so zooming needs a
        /// MapVisual.
        /// </summary>
        private ZoomScroll ZoomScroll { get; set; }

        /// <summary>
        /// True if layouting job can be executed in background, default is true. But in some special case, such as export thumbnail image stream, it's false.
        /// </summary>
        public bool ExecutingLayoutInBackground { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [is in editing link line].
        /// </summary>
        /// <value><c>true</c> if [is in editing link line]; otherwise, <c>false</c>.</value>
        public bool IsInEditingLinkLine
        {
            get { return _isInEditingLinkLineMode; }
        }

        /// <summary>
        /// Gets the selected rich text boxes.
        /// </summary>
        /// <value>The selected rich text boxes.</value>
        public IEnumerable<INMTextFormatEditTarget> SelectedRichTextBoxes
        {
            get
            {
                // An iterator body runs again on each enumeration, so the one instance handed to
                // the rich text bindings always reflects the current selection.
                if (MapVisual == null)
                    yield break;

                foreach (TopicNode node in SelectedNodes)
                {
                    // Selected nodes without a visual, or whose text part does not implement
                    // INMTextFormatEditTarget, are skipped instead of failing.
                    if (!MapVisual.VisualDictionary.ContainsKey(node))
                        continue;
                    var visual = MapVisual.VisualDictionary[node];
                    var part = visual.ActualVisual.GetPartElement(PartsEnum.Text);
                    if (!(part is INMTextFormatEditTarget))
                        continue;

                    yield return part as INMTextFormatEditTarget;
                }
            }
        }

        /// <summary>
        /// Gets the selected nodes.
        /// </summary>
        /// <value>The selected nodes.</value>
        public IEnumerable<TopicNode> SelectedNodes
        {
            // Returns the live list rather than a copy, so callers that change selection while
            // iterating take ToArray first, as the edit commands do.
            get { return SelectedNodesList; }
        }

        /// <summary>
        /// Occurs when [selected nodes changed].
        /// </summary>
        public event EventHandler SelectedNodesChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Whether the map is in presentation mode.
        /// </summary>
        public bool IsPresentationMode
        {
            get { return (bool)GetValue(IsPresentationModeProperty); }
            set { SetValue(IsPresentationModeProperty, value); }
        }

        /// <summary>
        /// Which kind of presentation mode to use when presentation mode is activated.
        /// </summary>
        public PresentationMode PresentationMode
        {
            get { return (PresentationMode)GetValue(PresentationModeProperty); }
            set { SetValue(PresentationModeProperty, value); }
        }

        internal UndoManager UndoHistory
        {
            get
            {
                // Created on first use so a view that never presents does not allocate it.
                if (_presentationUndoManager == null)
                    _presentationUndoManager = new UndoManager();
                return _presentationUndoManager;
            }
        }

        /// <summary>
        /// Nodes that were presented if IsPresentationMode is true.
        /// </summary>
        public TopicNode[] CurrentPresentationNodes { get; private set; }

        /// <summary>
        /// Whether the map is in editing presentation slide mode.
        /// </summary>
        public bool IsInEditingSlideMode
        {
            // Requires Map, its Document and the document's View to be set; it is true while a
            // presentation slide is being edited.
            get { return Map.Document.View.CurrentEditingSlide != null; }
        }

        /// <summary>
        /// Remembers the addToUndoList argument of the previous PresentNodes call; it decides
        /// whether that call's nodes are pushed to UndoHistory when the next call replaces them.
        /// </summary>
        private bool AddToUndoList { get; set; }

        /// <summary>
        /// The current zoom factor in %.
        /// </summary>
        public double ZoomFactor
        {
            // Reads MapVisual directly, so it needs a visual; 1 means 100 percent.
            get { return MapVisual.ZoomFactor; }
            set
            {
                // Zooming goes through ZoomScroll rather than setting MapVisual.ZoomFactor
                // directly.
                ZoomScroll.ZoomToValue(value);
            }
        }

        #endregion Properties

        #region Neighbour navigation

        private void AddNavigationCommandBindings()
        {
            // The same two handlers serve all four directions; SelectNeighbour_Executed tells the
            // directions apart through e.Command.
            var bindings = new[]
            {
                new CommandBinding(DataCommands.SelectUp, SelectNeighbour_Executed, SelectNeighbour_CanExecute),
                new CommandBinding(DataCommands.SelectDown, SelectNeighbour_Executed, SelectNeighbour_CanExecute),
                new CommandBinding(DataCommands.SelectLeft, SelectNeighbour_Executed, SelectNeighbour_CanExecute),
                new CommandBinding(DataCommands.SelectRight, SelectNeighbour_Executed, SelectNeighbour_CanExecute)
            };

            // Bound on the MapVisual itself, so a new set is added to each visual created by
            // AttachMapVisual.
            MapVisual.CommandBindings.AddRange(bindings);

            foreach (CommandBinding binding in bindings)
            {
                var routedCommand = binding.Command as RoutedCommand;
                if (routedCommand == null)
                    continue;

                // Each command's default gestures are copied into input bindings on the visual, so
                // the arrow keys work while the map has focus; non-InputGesture entries are
                // skipped.
                foreach (object gesture in routedCommand.InputGestures)
                {
                    if (gesture is InputGesture)
                        MapVisual.InputBindings.Add(new InputBinding(binding.Command, gesture as InputGesture));
                }
            }
        }

        private void SelectNeighbour_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled; the execute handler decides whether the key does anything.
            e.CanExecute = true;
        }

        private void SelectNeighbour_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // In slide presentation the arrow keys do not move anything.
            if (IsPresentationMode && PresentationMode == PresentationMode.Slides)
                return;

            NavigationDirection direction;
            // Any command other than Up, Down or Left counts as Right.
            if (e.Command == DataCommands.SelectUp)
                direction = NavigationDirection.Up;
            else if (e.Command == DataCommands.SelectDown)
                direction = NavigationDirection.Down;
            else if (e.Command == DataCommands.SelectLeft)
                direction = NavigationDirection.Left;
            else
                direction = NavigationDirection.Right;

            // In walkthrough presentation the arrows move the presented node instead of the
            // selection.
            if (IsPresentationMode && PresentationMode == PresentationMode.Walkthrough)
            {
                TopicNode next = FindNeighbour(Document.PresentationNavigator.CurrentPresentationNode, direction);
                if (next == null)
                    return;

                Document.PresentationNavigator.CurrentPresentationNode = next;
                return;
            }

            // The last selected node is the starting point; with no selection FindNeighbour
            // returns the root topic.
            TopicNode target = FindNeighbour(SelectedNodes.LastOrDefault(), direction);
            if (target == null)
                return;

            SelectExclusively(target);
        }

        /// <summary>
        /// True when the key points the way the node's children are laid out, for example Right
        /// with orientation Right.
        /// </summary>
        private static bool IsTowardsChildren(NavigationDirection direction, AxisLayoutSettings.LayoutOrientation orientation)
        {
            return (direction == NavigationDirection.Up && orientation == AxisLayoutSettings.LayoutOrientation.Up)
                   || (direction == NavigationDirection.Down && orientation == AxisLayoutSettings.LayoutOrientation.Down)
                   || (direction == NavigationDirection.Left && orientation == AxisLayoutSettings.LayoutOrientation.Left)
                   || (direction == NavigationDirection.Right && orientation == AxisLayoutSettings.LayoutOrientation.Right);
        }

        /// <summary>
        /// True when the key points opposite to the layout orientation, for example Left when
        /// children grow to the Right.
        /// </summary>
        private static bool IsTowardsParent(NavigationDirection direction, AxisLayoutSettings.LayoutOrientation orientation)
        {
            return (direction == NavigationDirection.Up && orientation == AxisLayoutSettings.LayoutOrientation.Down)
                   || (direction == NavigationDirection.Down && orientation == AxisLayoutSettings.LayoutOrientation.Up)
                   || (direction == NavigationDirection.Left && orientation == AxisLayoutSettings.LayoutOrientation.Right)
                   || (direction == NavigationDirection.Right && orientation == AxisLayoutSettings.LayoutOrientation.Left);
        }

        /// <summary>
        /// Tries in order: the first child when the key points toward the node's own children; a
        /// spatial search for nodes that are not plain topics; a spatial search for the root; the
        /// parent when the key points back along the parent's orientation; the next or previous
        /// sibling along the parent's axis; and finally the spatial search. Child direction uses
        /// the node's own layout settings, while parent and sibling moves use the parent's.
        /// </summary>
        private TopicNode FindNeighbour(TopicNode node, NavigationDirection direction)
        {
            if (node == null)
                return RootTopic;

            if (IsTowardsChildren(direction, node.View.AxisLayoutSettings.Orientation))
            {
                TopicNode child = GetFirstChild(node);
                if (child != null)
                    return child;
            }

            if (node.TopicNodeType != TopicNodeType.Topic)
            {
                TopicNode nearest = FindNearestInDirection(node, direction);
                if (nearest != null)
                    return nearest;
            }

            TopicNode parent = node.ParentTopicNode;
            if (parent == null)
                return FindNearestInDirection(node, direction);

            TopicNode result = null;
            AxisLayoutSettings settings = parent.View.AxisLayoutSettings;
            if (IsTowardsParent(direction, settings.Orientation))
            {
                result = node.ParentTopicNode;
            }
            else if (!settings.IsHorizontal && direction.IsEqualToAny(NavigationDirection.Up, NavigationDirection.Down))
            {
                result = direction == NavigationDirection.Down ? GetNextSibling(node) : GetPreviousSibling(node);
            }
            else if (settings.IsHorizontal && direction.IsEqualToAny(NavigationDirection.Left, NavigationDirection.Right))
            {
                result = direction == NavigationDirection.Right ? GetNextSibling(node) : GetPreviousSibling(node);
            }

            if (result != null)
                return result;

            return FindNearestInDirection(node, direction);
        }

        /// <summary>
        /// Compares the node's first hot spot against each visible, non-boundary candidate that
        /// lies further in the key direction, and keeps the one with the shortest distance vector.
        /// Each axis of that vector is the smallest absolute offset among several edge and center
        /// pairs. Example for Right: node right edge 100, top 0, bottom 20; candidate left 130,
        /// right 200, top 10, bottom 30, center (165, 20); X = min(30, 65) = 30, Y = 0 because the
        /// bottoms differ by 0, so the length is 30. Returns null when no candidate qualifies.
        /// </summary>
        private TopicNode FindNearestInDirection(TopicNode node, NavigationDirection direction)
        {
            // A boundary directly under the root jumps straight to the root.
            if (node.IsBoundary && node.ParentTopicNode == node.Map.RootTopic)
                return node.Map.RootTopic;

            TopicNode nearest = null;
            Rect bounds = MapVisual.GetTopicHotSpots(node).First();
            double minDistance = double.PositiveInfinity;

            foreach (TopicNode candidate in Map.AllVisibleTopicNodes)
            {
                if (candidate == node || candidate.IsBoundary || !MapVisual.IsTopicNodeVisible(candidate))
                    continue;

                Rect candidateBounds = MapVisual.GetTopicHotSpots(candidate).First();
                Point center = candidateBounds.GetCenter();
                Point distance = new Point();

                switch (direction)
                {
                    case NavigationDirection.Up:
                        // A candidate only counts for Up when its top edge is strictly above the
                        // node's top edge; the other directions test their leading edge the same
                        // way.
                        if (candidateBounds.Top >= bounds.Top)
                            continue;
                        distance.X = MinAbs(bounds.Left - candidateBounds.Left, bounds.Left - candidateBounds.Right, bounds.Left - center.X,
                                            bounds.Right - candidateBounds.Left, bounds.Right - center.X, bounds.Right - candidateBounds.Right);
                        distance.Y = MinAbs(bounds.Top - candidateBounds.Bottom, bounds.Top - center.Y);
                        break;
                    case NavigationDirection.Down:
                        if (candidateBounds.Bottom <= bounds.Bottom)
                            continue;
                        distance.X = MinAbs(bounds.Left - candidateBounds.Left, bounds.Left - candidateBounds.Right, bounds.Left - center.X,
                                            bounds.Right - candidateBounds.Left, bounds.Right - center.X, bounds.Right - candidateBounds.Right);
                        distance.Y = MinAbs(bounds.Bottom - candidateBounds.Top, bounds.Bottom - center.Y);
                        break;
                    case NavigationDirection.Left:
                        if (candidateBounds.Left >= bounds.Left)
                            continue;
                        distance.X = MinAbs(bounds.Left - candidateBounds.Right, bounds.Left - center.X);
                        distance.Y = MinAbs(bounds.Top - candidateBounds.Top, bounds.Top - center.Y, bounds.Top - candidateBounds.Bottom,
                                            bounds.Bottom - candidateBounds.Top, bounds.Bottom - center.Y, bounds.Bottom - candidateBounds.Bottom);
                        break;
                    case NavigationDirection.Right:
                        if (candidateBounds.Right <= bounds.Right)
                            continue;
                        distance.X = MinAbs(bounds.Right - candidateBounds.Left, bounds.Right - center.X);
                        distance.Y = MinAbs(bounds.Top - candidateBounds.Top, bounds.Top - center.Y, bounds.Top - candidateBounds.Bottom,
                                            bounds.Bottom - candidateBounds.Top, bounds.Bottom - center.Y, bounds.Bottom - candidateBounds.Bottom);
                        break;
                }

                // Euclidean length of the per-axis minimum offsets; because the comparison is
                // strict, the first candidate wins a tie.
                double length = distance.ToVector().Length;
                if (length < minDistance)
                {
                    minDistance = length;
                    nearest = candidate;
                }
            }

            return nearest;
        }

        /// <summary>
        /// Returns the smallest absolute value among the arguments, or double.MaxValue when none
        /// are given.
        /// </summary>
        private static double MinAbs(params double[] values)
        {
            double min = double.MaxValue;
            foreach (double value in values)
            {
                if (Math.Abs(value) < min)
                    min = Math.Abs(value);
            }
            return min;
        }

        private TopicNode GetFirstChild(TopicNode node)
        {
            // A collapsed node has no child to move to, so navigation falls back to the parent,
            // sibling or spatial rules.
            if (!node.View.IsExpanded)
                return null;

            // Skips callouts, boundaries and other node types that are not plain topics.
            foreach (TopicNode child in node.SubTopics)
            {
                if (child.TopicNodeType == TopicNodeType.Topic)
                    return child;
            }
            return null;
        }

        private TopicNode GetPreviousSibling(TopicNode node)
        {
            // Only default-type topics have siblings here; other types are reached by the spatial
            // search.
            if (!node.IsDefaultTopicType)
                return null;
            if (node.ParentTopicNode == null)
                return null;

            int index = node.ParentTopicNode.SubTopics.IndexOf(node) - 1;
            if (index < 0)
                return null;

            TopicNode sibling = node.ParentTopicNode.SubTopics[index];
            TopicNodeVisual visual = MapVisual.GetTopicNodeVisual(sibling);
            // A hidden or not yet created previous sibling ends the step with null rather than
            // looking further back.
            if (visual == null || visual.ViewModel.IsHidden)
                return null;

            return sibling;
        }

        private TopicNode GetNextSibling(TopicNode node)
        {
            if (!node.IsDefaultTopicType)
                return null;
            if (node.ParentTopicNode == null)
                return null;

            int index = node.ParentTopicNode.SubTopics.IndexOf(node) + 1;
            if (index >= node.ParentTopicNode.SubTopics.Count)
                return null;

            TopicNode sibling = node.ParentTopicNode.SubTopics[index];
            // Stepping forward never leaves a plain topic for a callout, boundary or floating
            // topic; those are reached spatially.
            if (node.TopicNodeType == TopicNodeType.Topic
                && sibling.TopicNodeType.IsEqualToAny(TopicNodeType.Callout, TopicNodeType.Boundary, TopicNodeType.FloatingTopic))
                return null;

            // A hidden or visual-less next sibling also yields null.
            TopicNodeVisual visual = MapVisual.GetTopicNodeVisual(sibling);
            if (visual == null || visual.ViewModel.IsHidden)
                return null;

            return sibling;
        }

        #endregion Neighbour navigation

        #region Edit commands

        public void AddEditCommandBindings()
        {
            // Public so it can be called outside the constructor; the constructor calls it only
            // outside viewer mode.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, DeleteTopicNode_CmdExecuted, DeleteTopicNode_CanExecute));
            CommandBindings.Add(new CommandBinding(GuiCommands.InsertLinkLine, InsertLinkLine_OnCommand, InsertLinkLine_CanExecute));
            CommandBindings.Add(new CommandBinding(GuiCommands.SmoothLinkLine, SmoothLinkLineExecuted, SmoothLinkLineCanExecute));
            CommandBindings.Add(new CommandBinding(GuiCommands.ToggleAutomaticLinkLine, ToggleAutomaticLinkLineExecuted, ToggleAutomaticLinkLineCanExecute));
            CommandBindings.Add(new CommandBinding(DataCommands.Group, Group_CmdExecuted, Group_CmdCanExecute));
            CommandBindings.Add(new CommandBinding(DataCommands.UnGroup, UnGroup_CmdExecuted, UnGroup_CmdCanExecute));

            CommandBindings.Add(new CommandBinding(DataCommands.Indent, Indent_Executed, Indent_CanExecute));
            CommandBindings.Add(new CommandBinding(DataCommands.Outdent, Outdent_Executed, Outdent_CanExecute));

            // Passes the SelectedRichTextBoxes iterator, which is re-evaluated on each
            // enumeration, so text formatting commands always act on the currently selected text
            // parts.
            MineTro.Gui.View.NodeParts.RichTextEditBoxCommandBinding.AddCommandBindings(this, new DirectValueProvider<IEnumerable<MineTro.Gui.View.NodeParts.INMTextFormatEditTarget>>(SelectedRichTextBoxes));
        }

        /// <summary>
        /// Indents the selected nodes.
        /// </summary>
        private void Indent_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A snapshot is taken because indenting changes the tree and the selection; the
            // returned topics are then reselected through their IsSelected flags, which feeds
            // Map_PreviewIsSelectedChanged.
            var selectedTopics = SelectedNodes.ToArray();
            var indentedTopics = CommonCmdActions.ExecuteIndentCmd(selectedTopics);
            ClearSelection();
            foreach (TopicNode tp in indentedTopics)
            {
                tp.IsSelected = true;
            }
        }

        /// <summary>
        /// Determines whether the Indent command can executed or not
        /// </summary>
        /// <param name="sender">
        /// contains a reference to the control/object that raised the command. 
        /// </param>
        /// <param name="e">
        /// contains the event data. The state of the command should be returned by 
        /// setting CanExecute to true or false.
        /// </param>
        private void Indent_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CommonCmdActions sets e.CanExecute from the current selection.
            CommonCmdActions.CanIndentCmdExecute(e, SelectedNodes.ToArray());
        }

        /// <summary>
        /// Outdents the selected nodes.
        /// </summary>
        private void Outdent_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Same pattern as indent: snapshot, run, clear, then reselect the moved topics.
            var selectedTopics = SelectedNodes.ToArray();
            var outdentedTopics = CommonCmdActions.ExecuteOutdentCmd(selectedTopics);
            ClearSelection();
            foreach (TopicNode tp in outdentedTopics)
            {
                tp.IsSelected = true;
            }
        }

        private void Outdent_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            CommonCmdActions.CanOutdentExecute(e, SelectedNodes.ToArray());
        }

        private void Group_CmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Returns null when grouping did not happen, in which case nothing is selected or
            // edited.
            var groupTopic = CommonCmdActions.Group(SelectedNodes.ToArray());

            if (groupTopic == null)
                return;

            // Queued at Input priority, so selecting the new group topic and opening its text
            // editor happen after the command handler has returned.
            Dispatcher.BeginInvoke(new Action
                (() =>
                     {
                         groupTopic.IsSelected = true;
                         groupTopic.View.IsEditing = true;
                     }), DispatcherPriority.Input);
        }

        private void Group_CmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            CommonCmdActions.GroupCanExecute(SelectedNodes.ToArray(), e);
        }

        private void UnGroup_CmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            CommonCmdActions.Ungroup(SelectedNodes.ToArray());
        }

        private void UnGroup_CmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            CommonCmdActions.UngroupCanExecute(SelectedNodes.ToArray(), e);
        }

        /// <summary>
        /// Link lines use the line of their LinkLine visual; any other node is cast to
        /// FlexibleLineNodeDecorator, so callers pass only link lines or Line-shaped topics. A
        /// missing visual yields null.
        /// </summary>
        private FlexibleLine GetFlexibleLine(TopicNode node)
        {
            if (node.IsLinkLine)
            {
                LinkLine linkLineVisual = MapVisual.GetLinkLineVisual(node);
                return linkLineVisual != null ? linkLineVisual.FlexibleLine : null;
            }

            TopicNodeVisual visual = MapVisual.TryGetTopicNodeVisual(node);
            return visual != null ? ((FlexibleLineNodeDecorator)visual.ActualVisual).Line : null;
        }

        private void DeleteTopicNode_CmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // A single line-like node gets special handling: a selected vertex is deleted instead
            // of the whole line, both inside one undo group.
            int countSelectedTopics = SelectedNodes.Count();

            if (countSelectedTopics == 1
                && (SelectedNodes.First().IsLinkLine
                    || SelectedNodes.First().View.TopicNodeStyle.ShapeStyle.TopicShapeStyle.ShapeType == ShapeType.Line))
            {
                using (UndoManager.BeginGroup(SelectedNodes.First(), ResourceStrings.GetDecodedString(30507)))
                {
                    var topic = SelectedNodes.First();
                    FlexibleLine flexibleLine = GetFlexibleLine(topic);

                    if (flexibleLine != null && flexibleLine.HasSelectedVertex())
                        flexibleLine.RemoveSelectedVertex();
                    else
                        topic.Remove();
                }
                return;
            }

            // When no selected node can be deleted, nothing happens; otherwise the whole selection
            // is passed on to the common delete routine.
            var selectedTopLevelNodes = TopicNode.GetTopLevelNodes(SelectedNodes.Where(_ => _.CanDelete())).ToArray();
            if (selectedTopLevelNodes.Length == 0)
                return;

            CommonCmdActions.DeleteTopicNode_CmdExecuted(SelectedNodes);
        }

        private void DeleteTopicNode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A single line with a selected vertex is always deletable, since only the vertex
            // goes; every other case uses the common rule.
            int countSelectedTopics = SelectedNodes.Count();

            if (countSelectedTopics == 1)
            {
                var topic = SelectedNodes.First();

                if (topic.View.TopicNodeStyle.ShapeStyle.ShapeType == ShapeType.Line || topic.IsLinkLine)
                {
                    FlexibleLine flexibleLine = GetFlexibleLine(topic);

                    if (flexibleLine != null && flexibleLine.HasSelectedVertex())
                    {
                        e.CanExecute = true;
                        return;
                    }
                }
            }
            CommonCmdActions.DeleteTopicNode_CanExecute(SelectedNodes, e);
        }

        private void InsertLinkLine_OnCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // A false result from the check stops the command before link-line mode is entered or
            // left.
            if (CommonCmdActions.PerformNaxTopicNodeNumberCheck(SelectedNodes.First()) == false)
                return;

            // The same command toggles the mode on and off.
            if (_isInEditingLinkLineMode)
            {
                ExitLinkLineMode();
            }
            else
            {
                EnterLinkLineMode();
            }
        }

        /// <summary>
        /// Restores the selection saved at entry and hides the tip; the mode flag, cursor and
        /// rectangle selection are reset only in LeaveLinkLineMode, which runs on the tip's
        /// ExitEvent.
        /// </summary>
        private void ExitLinkLineMode()
        {
            if (_linkLineSourceNodes != null)
            {
                SelectedNodesList.AddRange(_linkLineSourceNodes);
                UpdateSelectedNodesStatusWithCurrentSelectionList();
            }

            if (_linkLineTip != null)
                _linkLineTip.Hide();
        }

        private void OnLinkLineTipExit(object sender, GenericEventArgs<TopicNode> e)
        {
            LeaveLinkLineMode(e.Value);
        }

        /// <summary>
        /// Saves the selection before clearing it; in the opposite order the saved array would be
        /// empty and ExitLinkLineMode would have nothing to restore. Rectangle selection is
        /// disabled and a cross cursor shown while the mode is active.
        /// </summary>
        private void EnterLinkLineMode()
        {
            if (_linkLineTip == null)
            {
                _linkLineTip = new LinkLineTip(MapVisual);
                _linkLineTip.ExitEvent += OnLinkLineTipExit;
            }

            _linkLineTip.Show();

            _isInEditingLinkLineMode = true;
            RectangleSelection.IsEnabled = false;

            Cursor = Cursors.Cross;

            _linkLineSourceNodes = SelectedNodesList.ToArray();

            ClearSelection();
        }

        /// <summary>
        /// Undoes the state set by EnterLinkLineMode; the topic argument is not used here.
        /// </summary>
        private void LeaveLinkLineMode(TopicNode topic)
        {
            _isInEditingLinkLineMode = false;
            RectangleSelection.IsEnabled = true;

            Cursor = null;

            _linkLineSourceNodes = null;
        }

        private void InsertLinkLine_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // With no map shown, CanExecute keeps its default false.
            if (RootTopic == null)
                return;

            e.CanExecute = true;
            CommandTool.SetIsChecked(e, _isInEditingLinkLineMode);
        }

        private void SmoothLinkLineExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Where is lazy, so Count, First and the loop each evaluate the selection again; it
            // must not change in between.
            var items = SelectedNodes.Where(_ => (_.IsLinkLine || _.View.TopicNodeStyle.ShapeStyle.TopicShapeStyle.ShapeType == ShapeType.Line));
            if (items.Count() == 0)
                return;

            // All changes form one undo group keyed on the first line.
            using (UndoManager.BeginGroup(items.First()))
            {
                foreach (var item in items)
                {
                    var flexibleLine = GetFlexibleLine(item);
                    if (flexibleLine == null)
                        continue;

                    // A selected vertex is reset alone; otherwise every segment of the line
                    // becomes automatic.
                    if (flexibleLine.HasSelectedVertex())
                    {
                        flexibleLine.ResetSelectedVertex();
                    }
                    else
                    {
                        flexibleLine.SetAllSegmentsAutomatic();
                    }
                }
            }
        }

        private void SmoothLinkLineCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled if any selected node is not a link line or is a manual link line; an
            // automatic link line counts only when its shape type is Line.
            e.CanExecute = SelectedNodes.Any
                (_ => !_.IsLinkLine || !_.LinkLineData.IsAutomaticLinkLine
                          ? true
                          : _.View.TopicNodeStyle.ShapeStyle.TopicShapeStyle.ShapeType == ShapeType.Line);
        }

        /// <summary>
        /// Only sets lines to automatic, never back to manual; CanExecute turns the command off
        /// when the first selected link line is already automatic.
        /// </summary>
        private void ToggleAutomaticLinkLineExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var items = SelectedNodes.Where(_ => _.IsLinkLine);
            if (items.Count() == 0)
                return;

            using (UndoManager.BeginGroup(items.First()))
            {
                foreach (var item in items)
                {
                    item.LinkLineData.IsAutomaticLinkLine = true;
                }
            }
        }

        private void ToggleAutomaticLinkLineCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only the first selected link line decides; with none the command is disabled.
            var firstOrDefault = SelectedNodes.FirstOrDefault(_ => _.IsLinkLine);
            if (firstOrDefault == null)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = !firstOrDefault.LinkLineData.IsAutomaticLinkLine;
        }

        #endregion Edit commands

        #region Context Menu

        /// <summary>
        /// Called when [context menu opening].
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            // Remembered only when focus sits inside a topic visual; the walk goes up the logical
            // parents from the focused element.
            _contextMenuTopicVisual = FindAncestorTopicVisual(Keyboard.FocusedElement as FrameworkElement);
            if (_contextMenuTopicVisual != null)
                _contextMenuFocusedElement = Keyboard.FocusedElement;

            //no selection:
            if (SelectedNodes.IsEmpty())
            {
                // With nothing selected, the new-value menu appears only for a click on the empty
                // map and outside presentation, or in Edit presentation mode; otherwise
                // ContextMenu keeps whatever menu it held before.
                if (e.OriginalSource is MapVisual && (!IsPresentationMode || PresentationMode == PresentationMode.Edit))
                    ContextMenu = ContextMenuNewValue;
            }
            else if (SelectedNodes.First().IsLinkLine)
            {
                // The shared link-line menu is used when the first selected node is a link line.
                ContextMenu = ContextMenuLinkLine;
                AddGuiCommandMenuItems();
            }
            else
            {
                ContextMenu = ContextMenuExport;
                // Earlier search-target items are removed before the command items are rebuilt.
                RemoveCommandMenuItem();
                AddGuiCommandMenuItems();

                var visual = MapVisual.GetTopicNodeVisual(SelectedNodes.First());

                if (visual != null && visual.ActualVisual != null)
                {
                    var exportItems = visual.ActualVisual.GetSearchTargets();
                    if (exportItems != null && exportItems.Count() > 0)
                    {
                        ContextMenu.Items.Insert(0, new Separator());
                        // Reversing and then inserting each item at index 0 keeps the original
                        // order: targets A, B become B, then A in front, giving A, B, separator.
                        exportItems.Reverse
                                   ().ForEach
                            (_ => ContextMenu.Items.Insert(0, _));
                    }
                }
            }

            // When any selected node has text, the rich text popup opens next to the menu; the
            // handler removes itself, so it fires once.
            if (SelectedNodes.Any(node => node.Topic != null && node.Topic.HasText))
            {
                ContextMenu.Opened += ContextMenu_Opened;
            }

            base.OnContextMenuOpening(e);
        }

        /// <summary>
        /// Keeps only items tagged GuiCmd, which ContextMenuExport sets on every item loaded from
        /// resources, and removes everything inserted at runtime.
        /// </summary>
        private void RemoveCommandMenuItem()
        {
            ContextMenu menu = ContextMenuExport;
            List<object> itemsToRemove = new List<object>();
            foreach (var item in menu.Items)
            {
                FrameworkElement ele = item as FrameworkElement;
                if (ele != null && "GuiCmd".Equals(ele.Tag))
                    continue;

                itemsToRemove.Add(item);
            }
            // Removal happens after the loop so the Items collection is not modified while it is
            // enumerated.
            itemsToRemove.ForEach(item => menu.Items.Remove(item));
        }

        /// <summary>
        /// Walks up the logical Parent chain and stops with null at the first focus scope or when
        /// the parent is not a FrameworkElement.
        /// </summary>
        private TopicNodeVisual FindAncestorTopicVisual(FrameworkElement frmElement)
        {
            if (frmElement is TopicNodeVisual)
                return frmElement as TopicNodeVisual;

            if (FocusManager.GetIsFocusScope(frmElement))
                return null;

            if (frmElement.Parent is FrameworkElement)
                return FindAncestorTopicVisual(frmElement.Parent as FrameworkElement);

            return null;
        }

        private void AddGuiCommandMenuItems()
        {
            // Items added by the previous call are taken out first, so repeated openings do not
            // pile up copies.
            _addedMenuItems.ForEach(item => ContextMenuExport.Items.Remove(item));
            _addedMenuItems.Clear();

            var applicationContext = Application.Current.MainWindow as IApplicationContext;
            IEnumerable<IGuiCommand> commands = applicationContext.GetGuiCommands(UIArea.TopicContextMenu);

            object[] items = ContextMenuExport.Items.Cast<object>().ToArray();
            // New items go right after the marker item, or at the end of the menu when no item
            // carries the marker tag.
            object marker = items.FirstOrDefault(item => item is MenuItem && (item as MenuItem).Tag as string == ResourceStrings.GetDecodedString(30402));
            int index = marker == null ? items.Length : items.IndexOf(marker) + 1;

            IEnumerable<IGuiCommand> pluginCommands = (Application.Current.MainWindow as IApplicationContext).GetGuiCommands(UIArea.PluginsMenu);
            // Plugin commands are gathered into one submenu, with a separator wherever the group
            // changes from the previous command.
            if (!pluginCommands.IsEmpty())
            {
                var pluginMenu = new MenuItem();
                pluginMenu.Header = LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(30579));

                string group = pluginCommands.First().Group;
                foreach (IGuiCommand command in pluginCommands)
                {
                    if (command.Group != group)
                        pluginMenu.Items.Add(new Separator());

                    pluginMenu.Items.Add(CreateGuiCommandMenuItem(command));
                    group = command.Group;
                }

                _addedMenuItems.Add(pluginMenu);
                ContextMenuExport.Items.Insert(index++, pluginMenu);
            }

            if (commands.IsEmpty())
                return;

            var separator = new Separator();
            // A leading separator divides the built-in items from the topic context commands.
            ContextMenuExport.Items.Insert(index++, separator);
            _addedMenuItems.Add(separator);

            string currentGroup = commands.First().Group;
            foreach (IGuiCommand command in commands)
            {
                // Only adjacent commands are compared, so groups A, A, B give separator, a1, a2,
                // separator, b1.
                if (command.Group != currentGroup)
                {
                    separator = new Separator();
                    ContextMenuExport.Items.Insert(index++, separator);
                    _addedMenuItems.Add(separator);
                }

                MenuItem menuItem = CreateGuiCommandMenuItem(command);
                ContextMenuExport.Items.Insert(index++, menuItem);
                _addedMenuItems.Add(menuItem);
                currentGroup = command.Group;
            }
        }

        /// <summary>
        /// Builds the item, its icon and its command binding, adds child commands recursively, and
        /// rebuilds the submenu whenever the command reports changed children.
        /// </summary>
        private static MenuItem CreateGuiCommandMenuItem(IGuiCommand command)
        {
            var menuItem = new MenuItem();
            menuItem.Header = command.CreateHeader();
            menuItem.Icon = new ContentPresenter
                                {
                                    Content = command.CreateImage(),
                                    Width = 16d
                                };
            NMCommandHelper.SetNMCommand(menuItem, command.NMCommand);
            NMCommandHelper.SetNMCommandParameter(menuItem, command.NMCommandParameter);
            AddChildGuiCommands(command, menuItem);

            // The lambda captures menuItem, so the command keeps a reference to this item while
            // the subscription exists.
            command.ChildrenChanged += (sender, e) =>
                                           {
                                               menuItem.Items.Clear();
                                               AddChildGuiCommands(command, menuItem);
                                           };
            return menuItem;
        }

        private static void AddChildGuiCommands(IGuiCommand command, MenuItem menuItem)
        {
            // A command without children adds no submenu.
            if (command.Children.IsEmpty())
                return;

            string group = command.Children.First().Group;
            foreach (IGuiCommand child in command.Children)
            {
                if (child.Group != group)
                    menuItem.Items.Add(new Separator());

                menuItem.Items.Add(CreateGuiCommandMenuItem(child));
                group = child.Group;
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Unsubscribes at once, so the popup opens for this opening only.
            ContextMenu.Opened -= ContextMenu_Opened;

            var element = sender as FrameworkElement;
            if (element == null)
                return;

            // The popup is placed above the menu's screen rectangle, enlarged by 10 units
            // vertically so it does not touch the menu.
            Point topLeft = element.PointToScreen(new Point(0d, 0d));
            Rect placement = new Rect(topLeft, element.RenderSize);
            placement.Inflate(0d, 10d);

            RichTextEditPopup.Popup.PlacementRectangle = placement;
            RichTextEditPopup.Popup.Placement = PlacementMode.Top;
            RichTextEditPopup.OpenPopup();
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            // The focus bookkeeping from OnContextMenuOpening lasts until the menu has fully
            // closed.
            _contextMenuTopicVisual = null;
            _contextMenuFocusedElement = null;
            ContextMenu.Closed -= ContextMenu_Closed;
        }

        protected override void OnContextMenuClosing(ContextMenuEventArgs e)
        {
            // Closed is subscribed here and removed in its own handler, so it runs once per
            // closing.
            if (ContextMenu != null)
                ContextMenu.Closed += ContextMenu_Closed;

            if (RichTextEditPopup.Popup != null)
            {
                // If the pointer is on the popup it fades out instead of closing at once.
                if (RichTextEditPopup.Popup.IsMouseOver)
                    RichTextEditPopup.StartAutoFading();
                else
                    RichTextEditPopup.ClosePopup();
            }

            // Runtime items are removed so the next opening, on any view, starts from the resource
            // items.
            RemoveCommandMenuItem();

            base.OnContextMenuClosing(e);
        }

        private static ContextMenu ContextMenuExport
        {
            get
            {
                if (_contextMenuExport == null)
                {
                    _contextMenuExport = Application.Current.FindResource("MapViewContextMenuExport") as ContextMenu;
                    // Tagging happens once on first load; every item in the resource must be a
                    // FrameworkElement for the cast to succeed.
                    foreach (object item in _contextMenuExport.Items)
                    {
                        ((FrameworkElement)item).Tag = "GuiCmd";
                    }
                }
                return _contextMenuExport;
            }
        }

        private static ContextMenu ContextMenuNewValue
        {
            get
            {
                // Loaded once from application resources and shared by all views.
                return _contextMenuNewValue ?? (_contextMenuNewValue = Application.Current.FindResource(ResourceStrings.GetDecodedString(30568)) as ContextMenu);
            }
        }

        private static ContextMenu ContextMenuLinkLine
        {
            get
            {
                return _contextMenuLinkLine ?? (_contextMenuLinkLine = Application.Current.FindResource(ResourceStrings.GetDecodedString(30619)) as ContextMenu);
            }
        }

        private RichTextEditCommandPopup RichTextEditPopup
        {
            get
            {
                if (_richTextEditPopup == null)
                {
                    // Created on first use with this view as its command source.
                    _richTextEditPopup = new RichTextEditCommandPopup();
                    _richTextEditPopup.CommandSource = this;
                }
                return _richTextEditPopup;
            }
        }

        #endregion Context Menu

        #region Mouse handling

        private void MapVisual_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Keyboard focus moves to the map so that arrow keys and shortcuts reach its bindings.
            if (!MapVisual.IsKeyboardFocusWithin)
                MapVisual.Focus();

            // Marking the event handled stops it from bubbling further; the click position is kept
            // for the drag test on release.
            e.Handled = true;
            _mouseDownPosition = e.GetPosition(MapVisual);

            // A double-click on empty map during presentation ends the current presentation view.
            if (e.ClickCount > 1 && IsPresentationMode)
            {
                TopicNode hit = MapVisual.HitTest(e.GetPosition(MapVisual));
                if (hit == null)
                    ClearCurrentPresentationNode();
            }

            // While the format painter holds a copied style, a press on a topic applies it.
            if (!FormatPainter.IsInCopy)
                return;

            TopicNode target = MapVisual.HitTest(e.GetPosition(MapVisual));
            if (target != null)
                FormatPainter.ApplyCopiedStyle(target);
        }

        private void MapVisual_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only left presses start the release timer.
            if (e.ChangedButton != MouseButton.Left)
                return;

            _mouseReleaseObserved = false;

            // If the timer is still running from an earlier press, it is stopped and unsubscribed
            // first, so the Tick handler is never attached twice.
            if (_longPressTimer.IsEnabled)
            {
                _longPressTimer.Stop();
                _longPressTimer.Tick -= LongPressTimer_Tick;
            }

            _longPressTimer.Interval = TimeSpan.FromMilliseconds(50d);
            _longPressTimer.Tick += LongPressTimer_Tick;
            _longPressTimer.Start();
        }

        private void LongPressTimer_Tick(object sender, EventArgs e)
        {
            // Still pressed: keep polling every 50 ms.
            if (Mouse.LeftButton != MouseButtonState.Released)
                return;

            _mouseReleaseObserved = true;
            _longPressTimer.Stop();
            _longPressTimer.Tick -= LongPressTimer_Tick;
        }

        private void MapVisual_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // In slide presentation a left click advances to the next slide unless the timer has
            // already seen the release.
            if (IsPresentationMode && PresentationMode == PresentationMode.Slides)
            {
                if (_mouseReleaseObserved)
                    return;

                PresentationCommands.PresentNext.Execute(null, null);
                return;
            }

            Point position = e.GetPosition(MapVisual);
            // Movement beyond the system drag thresholds on either axis counts as a drag and goes
            // to the base handler instead of changing the selection.
            bool movedHorizontally = Math.Abs(position.X - _mouseDownPosition.X) > SystemParameters.MinimumHorizontalDragDistance;
            bool movedVertically = Math.Abs(position.Y - _mouseDownPosition.Y) > SystemParameters.MinimumVerticalDragDistance;
            if (movedVertically || movedHorizontally)
            {
                base.OnMouseLeftButtonUp(e);
                return;
            }

            e.Handled = true;
            TopicNode node = MapVisual.HitTest(position);
            // A click on empty map clears the selection, focuses the map and leaves slide editing
            // if a slide is being edited.
            if (node == null)
            {
                ClearSelection();
                MapVisual.Focus();
                if (Map.Document.View.CurrentEditingSlide != null)
                    PresentationCommands.ToggleEditingPresentationSlide.Execute(Map.Document.View.CurrentEditingSlide, null);
                return;
            }

            // In walkthrough mode a click presents the node, or the parent of a clicked boundary,
            // and leaves the selection empty.
            if (PresentationMode == PresentationMode.Walkthrough)
            {
                ClearSelection();
                if (node.IsBoundary)
                {
                    Document.PresentationNavigator.CurrentPresentationNode = node.ParentTopicNode;
                    return;
                }
                Document.PresentationNavigator.CurrentPresentationNode = node;
                return;
            }

            // Ctrl toggles only the clicked node and keeps the rest of the selection.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                node.IsSelected = !node.IsSelected;
                return;
            }

            // A plain click on an already selected node keeps the whole current selection.
            if (!node.IsSelected)
            {
                ClearSelection();
                node.IsSelected = true;
            }
        }

        private void MapVisual_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ignored while some element holds mouse capture, and in walkthrough presentation.
            if (Mouse.Captured != null)
                return;

            if (IsPresentationMode && PresentationMode == PresentationMode.Walkthrough)
                return;

            var textElement = e.Source as TextElement;
            // Right-clicking text inside a single Line-shaped node being edited is left to the
            // text editor.
            if (textElement != null && SelectedNodes.Count() == 1)
            {
                if (SelectedNodes.First().View.TopicNodeStyle.ShapeStyle.TopicShapeStyle.ShapeType == ShapeType.Line
                    && SelectedNodes.First().View.IsEditing)
                    return;
            }

            TopicNode node = MapVisual.HitTest(e.GetPosition(MapVisual));
            if (node == null)
            {
                ClearSelection();
                return;
            }

            // Right-clicking an unselected node makes it the only selection before the context
            // menu appears.
            if (!node.IsSelected)
                SelectExclusively(node);

            ScrollToSelection();
        }

        private void MapVisual_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Swallows the right press during slide presentation, so the map's own right-button
            // handling does not run.
            if (IsPresentationMode && PresentationMode == PresentationMode.Slides)
                e.Handled = true;
        }

        private void MapVisual_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // In slide presentation a right click goes back one slide.
            if (!IsPresentationMode || PresentationMode != PresentationMode.Slides)
                return;

            e.Handled = true;
            PresentationCommands.PresentPrevious.Execute(null, null);
        }

        #endregion Mouse handling

        #region Managing IsSelected values

        private void Map_PreviewIsSelectedChanged(object sender, EventArgs e)
        {
            // Bridges a node's IsSelected flag into SelectedNodesList. Notifications that arrive
            // while IsInSelectionChange is set are ignored, because bulk updates set many flags
            // themselves and keep the list in step on their own.
            var node = sender as TopicNode;
            if (node == null)
                return;

            if (IsInSelectionChange)
                return;

            IsInSelectionChange = true;
            try
            {
                if (node.IsSelected)
                {
                    SelectedNodesList.Set(node);
                    // Keyboard focus follows the newly selected topic only when focus is already
                    // inside this view.
                    if (IsKeyboardFocusWithin)
                    {
                        TopicNodeVisual visual = MapVisual.TryGetTopicNodeVisual(node);
                        if (visual != null)
                            visual.Focus();
                    }
                }
                else
                {
                    SelectedNodesList.Remove(node);
                }

                UpdateSelectionHandlers(node);

                // With more than one node selected, vertex selection on link lines is cleared.
                if (SelectedNodesList.Count > 1)
                    DeselectLinkLineVertices();
            }
            finally
            {
                // The order matters: the committed snapshot is taken first, then clearing the flag
                // may raise SelectedNodesChanged, and only then the scroll and slide checks run.
                _committedSelection = SelectedNodesList.ToArray();
                IsInSelectionChange = false;
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Removes the handler first and adds it back only for selected nodes, so each handler is
        /// attached at most once and only while the node is selected.
        /// </summary>
        private void UpdateSelectionHandlers(TopicNode node)
        {
            if (node.IsLinkLine)
            {
                LinkLine linkLine = MapVisual.GetLinkLineVisual(node);
                if (linkLine == null)
                    return;

                linkLine.FlexibleLine.OnControlPointSelected -= FlexibleLine_OnControlPointSelected;
                if (node.IsSelected)
                    linkLine.FlexibleLine.OnControlPointSelected += FlexibleLine_OnControlPointSelected;
                return;
            }

            TopicNodeVisual visual = MapVisual.TryGetTopicNodeVisual(node);
            if (visual == null)
                return;

            visual.IsInEditingModeChanged -= TopicNodeVisual_IsInEditingModeChanged;
            if (node.IsSelected)
                visual.IsInEditingModeChanged += TopicNodeVisual_IsInEditingModeChanged;
        }

        private void SelectedNodesList_ListChanged(object sender, EventArgs e)
        {
            // Marks that a change happened so the IsInSelectionChange setter raises
            // SelectedNodesChanged; outside a guarded change the follow-up work runs at once.
            HasSelectionChanged = true;

            if (!IsInSelectionChange)
                OnSelectionChanged();
        }

        /// <summary>
        /// Use it in a using block: construction increments the suspension count and Dispose
        /// decrements it.
        /// </summary>
        private LayoutSuspensionScope BeginLayoutSuspension()
        {
            return new LayoutSuspensionScope(this);
        }

        /// <summary>
        /// Scrolls to the selection; while a slide is being edited, selecting any node outside that
        /// slide's computed topic set ends slide editing.
        /// </summary>
        private void OnSelectionChanged()
        {
            ScrollToSelection();

            if (Map == null)
                return;

            if (Map.Document.View.CurrentEditingSlide == null)
                return;

            IEnumerable<TopicNode> slideNodes = Map.RootTopic.AllTopicNodesIncludingSelf
                .Where(n => Map.Document.View.CurrentEditingSlide.TopicNodeIds.Contains(n.Id));
            TopicNode[] selectedTopics = MapVisual.ViewModel.CalculateSelectedTopics(slideNodes, false, null);

            if (SelectedNodes.FirstOrDefault(n => !selectedTopics.Contains(n)) != null)
                PresentationCommands.ToggleEditingPresentationSlide.Execute(Map.Document.View.CurrentEditingSlide, null);
        }

        private void ScrollToSelection()
        {
            // Does nothing under layout suspension, while a scroll is already queued, or unless
            // exactly one node is selected.
            if (_layoutSuspensionCount > 0)
                return;

            if (IsScrollToSelectionQueued)
                return;

            if (SelectedNodesList.Count != 1)
                return;

            // The flag stops repeated requests from queueing more than one scroll;
            // ScrollToSelectionAfterLayout clears it.
            IsScrollToSelectionQueued = true;
            Dispatcher.BeginInvoke(new Action(() =>
                                                  {
                                                      if (MapVisual == null)
                                                          return;

                                                      MapVisual.CheckAndExecuteAfterLayoutFinished(ScrollToSelectionAfterLayout, null, null);
                                                  }));
        }

        private void ScrollToSelectionAfterLayout()
        {
            try
            {
                // Forces layout so node bounds are current before they are measured.
                MapVisual.UpdateLayout();
                IsScrollToSelectionQueued = false;

                // Boundaries and link lines are never scrolled to; the last remaining selected
                // node is used with a 50 unit margin.
                TopicNode last = SelectedNodesList.LastOrDefault(n => !n.IsBoundary && !n.IsLinkLine && n.IsSelected);
                if (last == null)
                    return;

                MakeVisible(new[] { last }, 50d, MAKE_VISIBLE_ANIMATION_DURATION);
            }
            catch (Exception ex)
            {
                // Failures are rethrown wrapped, with the original as inner exception.
                throw new ApplicationException(ResourceStrings.GetDecodedString(30460), ex);
            }
        }

        private bool IsScrollToSelectionQueued { get; set; }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void ClearSelection()
        {
            // The list is emptied first, then every node's flag is brought in line with it.
            SelectedNodesList.Clear();
            UpdateSelectedNodesStatusWithCurrentSelectionList();
        }

        /// <summary>
        /// Set by every list change.
        /// </summary>
        private bool HasSelectionChanged { get; set; }

        private bool IsInSelectionChange
        {
            get { return _isInSelectionChange; }
            set
            {
                _isInSelectionChange = value;
                // Only leaving a change (value false) can raise SelectedNodesChanged, and never
                // while a rectangle drag is still previewing.
                if (!value && HasSelectionChanged && !_isPreviewingSelection)
                    RaiseSelectedNodesChanged();
            }
        }

        private void RectangleSelection_SelectionStarted(object sender, EventArgs e)
        {
            // Snapshot used by the Shift rule for the whole drag.
            _selectionAtStart = SelectedNodes.ToArray();
        }

        private void RectangleSelection_OnSelectionBoundsChanged(object sender, RectangleSelection.SelectionBoundsChangedEventArgs e)
        {
            // Runs for each rectangle update during a drag (Previewing true) and once when the
            // drag ends; the guard stops the flag changes below from coming back through
            // Map_PreviewIsSelectedChanged.
            IsInSelectionChange = true;
            try
            {
                _isPreviewingSelection = e.Previewing;
                TopicNode[] nodesInBounds = MapVisual.GetTopicNodesInBounds(e.SelectionBounds).ToArray();

                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    SelectedNodesList.Clear();
                    // Ctrl gives the symmetric difference with the committed selection: committed
                    // {A, B} and rectangle {B, C} give C, A.
                    SelectedNodesList.AddRange(nodesInBounds.Except(_committedSelection).Concat(_committedSelection.Except(nodesInBounds)));
                }
                else
                {
                    bool isShiftDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                    // Nodes outside the rectangle are dropped unless Shift is held and they were
                    // selected when the drag began; a ToList copy is used because the list is
                    // modified in the loop.
                    foreach (TopicNode node in SelectedNodesList.Except(nodesInBounds).ToList())
                    {
                        if (!isShiftDown || !_selectionAtStart.Contains(node))
                            SelectedNodesList.Remove(node);
                    }

                    foreach (TopicNode node in nodesInBounds)
                    {
                        SelectedNodesList.Set(node);
                    }
                }

                // Only a finished drag becomes the new committed selection, so previews always
                // compare against the state from before the drag.
                if (!e.Previewing)
                    _committedSelection = SelectedNodesList.ToArray();

                UpdateSelectedNodesStatusWithCurrentSelectionList();

                // A finished drag raises the event itself and clears HasSelectionChanged first, so
                // the setter in the finally block does not raise it a second time.
                if (!e.Previewing && HasSelectionChanged)
                {
                    HasSelectionChanged = false;
                    ScrollToSelection();
                    RaiseSelectedNodesChanged();
                }
            }
            finally
            {
                IsInSelectionChange = false;
            }
        }

        /// <summary>
        /// Pushes list membership onto the IsSelected flag of every node under the root and of
        /// every link line, and refreshes their handlers. The list is the source of truth here, and
        /// it does nothing while no map is shown.
        /// </summary>
        private void UpdateSelectedNodesStatusWithCurrentSelectionList()
        {
            if (RootTopic == null)
                return;

            bool hasMultipleSelection = SelectedNodesList.Count > 1;

            foreach (TopicNode node in RootTopic.AllTopicNodesIncludingSelf)
            {
                node.IsSelected = SelectedNodesList.Contains(node);
                UpdateSelectionHandlers(node);
            }

            foreach (TopicNode linkLine in Map.LinkLines)
            {
                linkLine.IsSelected = SelectedNodesList.Contains(linkLine);
                UpdateSelectionHandlers(linkLine);
            }

            if (hasMultipleSelection)
                DeselectLinkLineVertices();
        }

        private void TopicNodeVisual_IsInEditingModeChanged(object sender, EventArgs e)
        {
            var visual = sender as TopicNodeVisual;
            // When a selected topic enters or leaves text editing, the selection shrinks to that
            // topic.
            SelectOnly(visual.TopicNode);
        }

        private void FlexibleLine_OnControlPointSelected(object sender, EventArgs e)
        {
            var flexibleLine = sender as FlexibleLine;
            // Finds the link line that owns the line whose control point was picked, and makes it
            // the only selection.
            LinkLine linkLine = MapVisual.LinkLineVisuals.Values.First(l => l.FlexibleLine == flexibleLine);
            SelectOnly(linkLine.LinkLineNode);
        }

        /// <summary>
        /// Removes every other node from the list, but does not add the given node if it is
        /// missing, and then syncs all flags.
        /// </summary>
        private void SelectOnly(TopicNode node)
        {
            // Collected first and removed afterwards so the list is not changed while it is
            // enumerated.
            var nodesToRemove = new List<TopicNode>();
            foreach (TopicNode selected in SelectedNodesList)
            {
                if (selected == node)
                    continue;
                nodesToRemove.Add(selected);
            }

            foreach (TopicNode selected in nodesToRemove)
            {
                SelectedNodesList.Remove(selected);
            }

            UpdateSelectedNodesStatusWithCurrentSelectionList();
        }

        private void DeselectLinkLineVertices()
        {
            // Clears vertex selection on every selected link line that has a visual.
            foreach (TopicNode node in SelectedNodesList.Where(n => n.IsLinkLine))
            {
                LinkLine linkLine = MapVisual.GetLinkLineVisual(node);
                if (linkLine == null)
                    continue;

                linkLine.FlexibleLine.DeselectVertex();
            }
        }

        private bool CanStartRectangleSelection(Point point)
        {
            // A drag may start on empty space or on a boundary, but not on any other node.
            TopicNode node = MapVisual.HitTest(point);
            if (node != null)
                return node.IsBoundary;

            return true;
        }

        private void RaiseSelectedNodesChanged()
        {
            if (SelectedNodesChanged != null)
                SelectedNodesChanged(this, EventArgs.Empty);
        }

        public void SelectExclusively(params TopicNode[] value)
        {
            // Works on a snapshot, because clearing each flag removes the node from the live list
            // through Map_PreviewIsSelectedChanged.
            TopicNode[] nodes = SelectedNodes.ToArray();
            foreach (TopicNode node in nodes)
            {
                node.IsSelected = false;
            }

            // An empty argument leaves nothing selected.
            if (value.IsEmpty())
                return;

            foreach (TopicNode node in value)
            {
                node.IsSelected = true;
            }
        }

        private void SelectAllExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Selects only visible nodes, one flag at a time, each raising its own change
            // notification.
            Map.AllVisibleTopicNodes.ForEach(_ => _.IsSelected = true);
        }

        #endregion Managing IsSelected values

        #region Presentation Mode

        private static void OnIsPresentationModeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapView self = d as MapView;
            if (self != null)
                self.OnIsPresentationModeChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnIsPresentationModeChanged(bool oldValue, bool newValue)
        {
            // The visual's mode is mirrored, and the presentation undo history and current
            // presentation are reset on every switch in either direction.
            if (MapVisual != null)
                MapVisual.IsPresentationMode = IsPresentationMode;

            UndoHistory.Clear();
            ClearCurrentPresentationNode();
        }

        private void OnPresentationModeChanged()
        {
            // Rectangle selection works only in Edit mode; any mode change also clears the
            // selection.
            if (RectangleSelection != null)
                RectangleSelection.IsEnabled = PresentationMode == PresentationMode.Edit;

            ClearSelection();
        }

        public void PresentNodes(TopicNode[] selection, bool addToUndoList = false, SlideZoomMode zoomMode = SlideZoomMode.Normal)
        {
            // Arrays are compared by reference, so passing the same array again does not clear or
            // record anything.
            if (CurrentPresentationNodes != null && CurrentPresentationNodes != selection)
            {
                TopicNode[] previousNodes = CurrentPresentationNodes;
                // The previous nodes are recorded only if the previous call asked for it; the
                // recorded action replays them without recording and with the zoom mode of the
                // replacing call.
                if (previousNodes != selection && AddToUndoList)
                    UndoHistory.Add(new Action(() => PresentNodes(previousNodes, false, zoomMode)));

                ClearCurrentPresentationNode();
            }

            CurrentPresentationNodes = selection;
            ShowPresentationNodes(selection, zoomMode);
            // Stored for the next call; for example PresentNodes(A, true) followed by
            // PresentNodes(B) records A, but a later PresentNodes(C) does not record B.
            AddToUndoList = addToUndoList;
        }

        public void ClearCurrentPresentationNode()
        {
            // No-op without a current presentation or a visual; otherwise fades out the overlay's
            // fog and frame.
            if (CurrentPresentationNodes == null)
                return;

            if (MapVisual == null)
                return;

            presentationOverlay.FadeOutFog();
            presentationOverlay.FadeOutFrame();

            // With null presented nodes the adorner walk sets the flag to false on every
            // non-boundary visual in the tree.
            if (CurrentPresentationNodes != null && IsPresentationMode)
                SetControllerAdorners(null, MapVisual.RootTopic, false);

            CurrentPresentationNodes = null;
        }

        /// <summary>
        /// Returns margin and maximum zoom: Distant gives 100 and 1, CloseUp gives 0 and no zoom
        /// limit, and every other mode gives 50 and 2.
        /// </summary>
        internal static Tuple<double, double> GetZoomSettings(SlideZoomMode zoomMode)
        {
            switch (zoomMode)
            {
                case SlideZoomMode.Distant:
                    return Tuple.Create(100d, 1d);
                case SlideZoomMode.CloseUp:
                    return Tuple.Create(0d, double.PositiveInfinity);
                default:
                    return Tuple.Create(50d, 2d);
            }
        }

        private void ShowPresentationNodes(TopicNode[] nodes, SlideZoomMode zoomMode = SlideZoomMode.Normal)
        {
            // Null or empty input changes nothing.
            if (nodes == null || nodes.Count() == 0)
                return;

            // The view model expands the nodes into the topics to show, and their bounds are
            // unioned into one rectangle.
            TopicNode[] topics = MapVisual.ViewModel.CalculateSelectedTopics(nodes, false, null);
            Rect bounds = GetBounds(topics);
            if (bounds.IsEmpty && Debugger.IsAttached)
                Debugger.Break();

            Tuple<double, double> zoomSettings = GetZoomSettings(zoomMode);
            double margin = zoomSettings.Item1;
            // Slide editing outside presentation adds 25 units of margin for CloseUp.
            if (!IsPresentationMode && IsInEditingSlideMode && zoomMode == SlideZoomMode.CloseUp)
                margin += 25d;

            double maxZoom = zoomSettings.Item2;
            bounds.Inflate(margin, margin);

            Equations equation = Equations.InverseTriangle;
            double animationSeconds = 1.5;

            Vector offset;
            double additionalZoom;
            MapVisual.CalculateViewportChange(bounds, true, true, out offset, out additionalZoom, 0d, maxZoom, true);
            // Long moves or large zoom changes get 2.5 seconds instead of 1.5: at zoom 1 with
            // additionalZoom 0.5 the limit is 400 × 1.5 = 600, so an offset of 700 takes the
            // slower path.
            if (offset.Length > 400d * (MapVisual.ZoomFactor + additionalZoom) || additionalZoom > 2d)
                animationSeconds = 2.5;

            presentationOverlay.DrawFrame = !IsPresentationMode;
            // Version taken before animating; the callback does nothing if the view model has
            // changed since, so a stale transition never applies its view.
            long versionNumber = MapVisual.LatestVersionNumber;

            Action applyPresentationView = () =>
                {
                    if (MapVisual == null)
                        return;

                    if (versionNumber != MapVisual.ViewModel.LatestVersionNumber)
                        return;

                    // In presentation the adorners are turned off and topics faded over at least
                    // one second; in slide editing the highlight frame is shown.
                    if (IsPresentationMode)
                    {
                        double fadeSeconds = Math.Max(1d, animationSeconds);
                        SetControllerAdorners(null, MapVisual.RootTopic, false);
                        FadeTopics(CurrentPresentationNodes, Map.RootTopic, 1d, fadeSeconds);
                        return;
                    }

                    if (IsInEditingSlideMode)
                        ShowPresentationFrame();
                };

            // If the viewport would move less than one unit and not zoom, the view is applied at
            // once without an animation.
            if (offset.Length < 1d && additionalZoom == 0d)
            {
                applyPresentationView();
                return;
            }

            MapVisual.TransitionToViewport(bounds, equation, TimeSpan.FromSeconds(animationSeconds), true, true, applyPresentationView, 0d, maxZoom, true);
        }

        private Rect GetBounds(TopicNode[] nodes)
        {
            // Starts empty so the first union takes the first node's bounds; an empty array
            // returns Rect.Empty.
            Rect bounds = Rect.Empty;
            foreach (TopicNode node in nodes)
            {
                bounds.Union(MapVisual.GetBoundsOfTopic(node));
            }
            return bounds;
        }

        private void SetControllerAdorners(TopicNode[] presentedNodes, TopicNode node, bool isEnabled)
        {
            // Presented nodes receive the inverse flag and their subtrees are not visited;
            // boundaries and nodes without a visual are skipped together with their subtrees.
            if (presentedNodes != null && presentedNodes.Contains(node))
            {
                TopicNodeVisual presentedVisual = MapVisual.GetTopicNodeVisual(node);
                presentedVisual.IsControllerAdornerEnalbed = !isEnabled;
                return;
            }

            if (node.IsBoundary)
                return;

            TopicNodeVisual visual = MapVisual.GetTopicNodeVisual(node);
            if (visual == null)
                return;

            visual.IsControllerAdornerEnalbed = isEnabled;

            foreach (TopicNode child in node.DirectVisibleChildren)
            {
                SetControllerAdorners(presentedNodes, child, isEnabled);
            }
        }

        private void FadeTopics(TopicNode[] presentedNodes, TopicNode node, double opacity, double seconds)
        {
            // A presented node only has its connector animated, and its subtree keeps its opacity.
            if (presentedNodes != null && presentedNodes.Contains(node))
            {
                TopicNodeVisual presentedVisual = MapVisual.GetTopicNodeVisual(node);
                ConnectorBase2 presentedConnector = presentedVisual.ActualVisual.GetConnectorPart();
                if (presentedConnector != null)
                    presentedConnector.Visual.AlphaTo(opacity, seconds, null, 0d);
                return;
            }

            // A boundary is animated only when no presented node lies inside its parent's subtree,
            // and never when no nodes are presented.
            if (node.IsBoundary)
            {
                if (presentedNodes == null)
                    return;

                if (presentedNodes.FirstOrDefault(n => node.ParentTopicNode.AllTopicNodesIncludingSelf.Contains(n)) != null)
                    return;

                TopicNodeVisual boundaryVisual = MapVisual.GetTopicNodeVisual(node);
                boundaryVisual.AlphaTo(opacity, seconds, null, 0d);
                return;
            }

            // Other nodes animate their own visual and connector, then recurse into their visible
            // children.
            TopicNodeVisual visual = MapVisual.GetTopicNodeVisual(node);
            visual.AlphaTo(opacity, seconds, null, 0d);

            ConnectorBase2 connector = visual.ActualVisual.GetConnectorPart();
            if (connector != null)
                connector.Visual.AlphaTo(opacity, seconds, null, 0d);

            foreach (TopicNode child in node.DirectVisibleChildren)
            {
                FadeTopics(presentedNodes, child, opacity, seconds);
            }
        }

        private void ShowPresentationFrame()
        {
            // Shows the overlay frame around the current presentation nodes, if there are any.
            if (CurrentPresentationNodes == null)
                return;

            presentationOverlay.HighlightTopicSelection = CurrentPresentationNodes;
            presentationOverlay.FadeInFrame();
        }

        public void GenerateSnapshot(IEnumerable<TopicNode> nodes, int position)
        {
            // Creates the slide and records its node ids and the collapsed ids under its top-level
            // nodes in one undo group; nodes must not be empty because the document comes from the
            // first node.
            using (UndoManager.BeginGroup(Map))
            {
                PresentationSlide slide = nodes.First().Document.CreatePresentationSlide();
                slide.TopicNodeIds = nodes.Select(n => n.Id).ToArray();

                IEnumerable<TopicNode> topLevelNodes = MapVisual.ViewModel.GetTopLevelNodes(nodes);
                var collapsedIds = new List<string>();
                foreach (TopicNode node in topLevelNodes)
                {
                    MapVisual.ViewModel.GetCollapseChilderenID(node, collapsedIds);
                }
                slide.CollapsedTopicIds = collapsedIds.ToArray();

                // Position -1 appends the slide; any other value inserts it at that index.
                if (position == -1)
                    Map.Document.PresentationSlides.Add(slide);
                else
                    Map.Document.PresentationSlides.Insert(position, slide);
            }
        }

        #endregion Presentation Mode

        #region Theme commands

        private void ApplyTheme_CmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Theme theme = CommandTool.GetParameter(e) as Theme;
            // Without a map or a Theme parameter CanExecute stays false; the matching theme is
            // shown checked by case-insensitive id.
            if (Map != null && theme != null)
            {
                e.CanExecute = true;
                CommandTool.SetIsChecked(e, string.Equals(Map.Theme.Id, theme.Id, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        private void ApplyTheme_CmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Works on the map of the shown visual's root; a non-Theme parameter is ignored.
            Map m = RootTopic != null ? RootTopic.Map : null;

            object theme = CommandTool.GetParameter(e);
            if (m == null) return;
            if (theme is Theme)
            {
                m.Theme = theme as Theme;
            }
        }

        private void ResetToTheme_CmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Map m = RootTopic != null ? RootTopic.Map : null;

            object theme = CommandTool.GetParameter(e);
            if (m == null) return;
            if (theme is Theme)
            {
                // Only Yes proceeds; No and Cancel leave the map unchanged. Theme and style reset
                // share one undo group.
                if (MessageBox.Show(Application.Current.MainWindow, LocalizeStringExtension.Localize("Are you sure you want to reset styles to theme?"), LocalizeStringExtension.Localize("Information"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    using (m.BeginUndoGroup(null))
                    {
                        m.Theme = theme as Theme;
                        m.ResetStyles();
                    }
                }
            }
        }

        private void SetColorSet_CmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // A parameter that is not a ColorSet is ignored.
            Map m = RootTopic != null ? RootTopic.Map : null;

            object colorSet = CommandTool.GetParameter(e);
            if (m == null) return;
            if (colorSet is ColorSet)
            {
                m.ColorSet = colorSet as ColorSet;
            }
        }

        private void SetColorSet_CmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled; the matching color set is checked by case-insensitive id, and the
            // root topic is given as undo source.
            e.CanExecute = true;

            ColorSet setInTheme = Map != null ? Map.ColorSet : null;
            if (setInTheme != null)
            {
                ColorSet colorSet = CommandTool.GetParameter(e) as ColorSet;
                if (colorSet != null)
                    CommandTool.SetIsChecked(e, string.Equals(setInTheme.Id, colorSet.Id, StringComparison.InvariantCultureIgnoreCase));
            }
            CommandTool.SetUndoSource(e, RootTopic);
        }

        private void SetFontSet_CmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Map m = RootTopic != null ? RootTopic.Map : null;

            object fontSet = CommandTool.GetParameter(e);
            if (m == null) return;
            if (fontSet is FontSet)
            {
                m.FontSet = fontSet as FontSet;
            }
        }

        private void SetFontSet_CmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Same rules as the color set: always enabled, checked on a matching id, root topic as
            // undo source.
            e.CanExecute = true;

            FontSet fontSetInTheme = Map != null ? Map.FontSet : null;
            if (fontSetInTheme != null)
            {
                FontSet fontSet = CommandTool.GetParameter(e) as FontSet;
                if (fontSet != null)
                    CommandTool.SetIsChecked(e, string.Equals(fontSetInTheme.Id, fontSet.Id, StringComparison.InvariantCultureIgnoreCase));
            }
            CommandTool.SetUndoSource(e, RootTopic);
        }

        #endregion Theme commands

        #region MapVisual

        private static void OnMapChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Forwards old and new values to the overridable instance handler.
            MapView self = d as MapView;
            if (self != null)
                self.OnMapChanged((Map)e.OldValue, (Map)e.NewValue);
        }

        protected virtual void OnMapChanged(Map oldValue, Map newValue)
        {
            // The old visual is detached and disposed before the new one is created and attached;
            // a null map leaves no visual.
            SetMapVisual(newValue == null ? null : new MapVisual(newValue, ExecutingLayoutInBackground, true));

            // Suspension keeps the selection changes below from queueing an automatic scroll; the
            // early return still disposes the scope.
            using (BeginLayoutSuspension())
            {
                if (newValue == null)
                    return;

                // Edit mode starts with the root selected, and presentation modes start with
                // nothing selected.
                if (PresentationMode == PresentationMode.Edit)
                    SelectExclusively(newValue.RootTopic);
                else
                    SelectExclusively(null);

                SetFocusForMapView();

                // Centers at once when the root already has a visual, otherwise after the first
                // layout pass.
                if (MapVisual.TryGetTopicNodeVisual(MapVisual.RootTopic) != null)
                    CenterInView(MapVisual.RootTopic);
                else
                    MapVisual.CheckAndExecuteAfterLayoutFinished(CenterRootAfterLayout, null, null);
            }
        }

        private void CenterRootAfterLayout()
        {
            try
            {
                if (MapVisual == null || MapVisual.RootTopic == null)
                    return;

                // Forces layout so the root visual has final bounds before centering.
                MapVisual.UpdateLayout();
                CenterInView(MapVisual.RootTopic);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ResourceStrings.GetDecodedString(31029), ex);
            }
        }

        private void SetMapVisual(MapVisual mapVisual)
        {
            // Event handlers come off the old visual before it is disposed and replaced.
            DisposeMapVisual(MapVisual);

            if (MapVisual != null)
                MapVisual.Dispose();

            AttachMapVisual(mapVisual);

            if (mapVisual != null)
            {
                // These bindings sit on the visual, so they are added again for each new one.
                mapVisual.CommandBindings.Add(new CommandBinding(GuiCommands.FitToView, FitToView_OnCommand));
                mapVisual.CommandBindings.Add(new CommandBinding(GuiCommands.ZoomTo100, ZoomTo100_OnCommand));
                mapVisual.CommandBindings.Add(new CommandBinding(GuiCommands.FocusAndCenterRoot, FocusAndCenterRoot_OnCommand));
            }

            OnPropertyChanged(ResourceStrings.GetDecodedString(30283));
        }

        private void AttachMapVisual(MapVisual mapVisual)
        {
            // A null visual empties the presenter and clears MapVisual.
            if (mapVisual == null)
            {
                canvasPresenter.Content = null;
                MapVisual = null;
                return;
            }

            MapVisual = mapVisual;
            canvasPresenter.Content = mapVisual;
            AddNavigationCommandBindings();

            // Only ZoomScroll is kept; the pan and auto-scroll helpers are created without a
            // stored reference.
            new PanScroll(mapVisual);
            ZoomScroll = new ZoomScroll(mapVisual);
            new AutoScroll(mapVisual);

            // Rectangle selection is created per visual and asks CanStartRectangleSelection before
            // each drag.
            RectangleSelection = new RectangleSelection(MapVisual, CanStartRectangleSelection);
            RectangleSelection.SelectionBoundsChanged += RectangleSelection_OnSelectionBoundsChanged;
            RectangleSelection.SelectionStarted += RectangleSelection_SelectionStarted;
            RectangleSelection.IsEnabled = true;

            mapVisual.PreviewMouseDown += MapVisual_PreviewMouseDown;
            mapVisual.MouseDown += MapVisual_MouseDown;
            mapVisual.MouseLeftButtonUp += MapVisual_MouseLeftButtonUp;
            mapVisual.MouseRightButtonUp += MapVisual_MouseRightButtonUp;
            mapVisual.Map.PreviewIsSelectedChanged += Map_PreviewIsSelectedChanged;
            mapVisual.PreviewMouseRightButtonUp += MapVisual_PreviewMouseRightButtonUp;
            mapVisual.PreviewMouseRightButtonDown += MapVisual_PreviewMouseRightButtonDown;
            mapVisual.RootTopic.TopicNodeRemoving += RootTopic_TopicNodeRemoving;
            mapVisual.RootTopic.TopicNodeRemoved += RootTopic_TopicNodeRemoved;

            // Two-way binding keeps PresentationMode of the view and of the visual equal in both
            // directions.
            var binding = new Binding("PresentationMode")
                              {
                                  Source = this,
                                  Mode = BindingMode.TwoWay
                              };
            mapVisual.SetBinding(MineTro.Gui.View.MapVisual.PresentationModeProperty, binding);
            mapVisual.IsPresentationMode = IsPresentationMode;
        }

        private void DisposeMapVisual(MapVisual theMapVisual)
        {
            // Rectangle selection events are detached and the reference dropped before the
            // visual's own handlers are removed.
            if (RectangleSelection != null)
            {
                RectangleSelection.SelectionBoundsChanged -= RectangleSelection_OnSelectionBoundsChanged;
                RectangleSelection.SelectionStarted -= RectangleSelection_SelectionStarted;
                RectangleSelection = null;
            }

            if (theMapVisual != null)
            {
                theMapVisual.MouseDown -= MapVisual_MouseDown;
                theMapVisual.MouseLeftButtonUp -= MapVisual_MouseLeftButtonUp;
                theMapVisual.MouseRightButtonUp -= MapVisual_MouseRightButtonUp;
                theMapVisual.Map.PreviewIsSelectedChanged -= Map_PreviewIsSelectedChanged;
                theMapVisual.RootTopic.TopicNodeRemoving -= RootTopic_TopicNodeRemoving;
                theMapVisual.RootTopic.TopicNodeRemoved -= RootTopic_TopicNodeRemoved;
                // Leaves the detached visual out of presentation mode.
                theMapVisual.IsPresentationMode = false;
            }
        }

        private void RootTopic_TopicNodeRemoving(object sender, CanExcuteTopicNodeEventArgs e)
        {
            var topic = e.Node as TopicNode;
            if (topic == null)
                return;

            // The node about to be removed is deselected; if that empties the selection, a sibling
            // or parent becomes selected instead.
            topic.IsSelected = false;

            if (SelectedNodesList.Count == 0)
            {
                TopicNode siblingOrParent = CommonCmdActions.FindSiblingOrParent(topic);
                if (siblingOrParent != null)
                    siblingOrParent.IsSelected = true;
            }
        }

        private void RootTopic_TopicNodeRemoved(object sender, MineTro.Data.TopicNodeRemovedEventArgs e)
        {
            // Deselects every selected node in the removed subtree inside one guarded change, so
            // SelectedNodesChanged is raised once at the end rather than once per node.
            IsInSelectionChange = true;
            try
            {
                foreach (var gr in e.Topic.AllVisibleTopicNodesIncludingSelf)
                {
                    if (SelectedNodesList.Contains(gr))
                    {
                        HasSelectionChanged = true;
                        gr.IsSelected = false;
                        SelectedNodesList.Remove(gr);
                    }
                }
            }
            finally
            {
                IsInSelectionChange = false;
            }
        }

        /// <summary>
        /// Attaches the drag & drop advisor to this control.
        /// </summary>
        public void EnableDragDropAdvisor()
        {
            // Created once and reused; the advisor reads the live selection list through the value
            // provider.
            if (_dragAndDropAdvisor == null)
                _dragAndDropAdvisor = new TopicNodeDragAndDropAdvisor(new DirectValueProvider<IList<TopicNode>>(SelectedNodesList), this);
            DragDropManager.SetDragSourceAdvisor(this, _dragAndDropAdvisor);
        }

        /// <summary>
        /// Detaches the drag & drop advisor from this control.
        /// </summary>
        public void DisableDragDropAdvisor()
        {
            // Removes the drag source advisor from this control; the advisor object itself is kept
            // for a later EnableDragDropAdvisor.
            DragDropManager.SetDragSourceAdvisor(this, null);
        }

        #endregion MapVisual

        #region Zoom commands

        private void SetZoom_CmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            object parameter = CommandTool.GetParameter(e);
            // The parameter is a percentage, so 150 becomes a factor of 1.5.
            double zoom = Converter.ToValue<double>(parameter);
            ZoomFactor = zoom / 100;
        }

        private void SetZoom_CmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MapVisual != null;
            // Reports the current zoom back as a percentage, for example 1.25 as 125.
            if (e.CanExecute)
                CommandTool.SetValue(e, ZoomFactor * 100);
        }

        private void IncreaseZoom_CmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Steps of 0.25, which is 25 percentage points, for example 1.0 to 1.25.
            ZoomFactor += 0.25;
        }

        private void DecreaseZoom_CmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ZoomFactor -= 0.25;
        }

        private void ZoomTo100_OnCommand(object sender, ExecutedRoutedEventArgs e)
        {
            ZoomTo100();
        }

        private void ZoomTo100()
        {
            // Zooms only when the factor differs from 1.
            if (ZoomFactor != DefaultZoomFactor)
                ZoomFactor = DefaultZoomFactor;
        }

        private void FocusAndCenterRoot_OnCommand(object sender, ExecutedRoutedEventArgs e)
        {
            FocusAndCenterRoot();
        }

        private void FocusAndCenterRoot()
        {
            // Centering waits for layout so the map bounds are final.
            MapVisual.CheckAndExecuteAfterLayoutFinished(CenterRootInViewport, null, null);
        }

        private void CenterRootInViewport()
        {
            try
            {
                // Keeps the viewport size and moves its center to the map center: an 800 × 600
                // viewport with center (1000, 500) gets X 600 and Y 200.
                Rect viewport = MapVisual.Viewport;
                Vector center = MapVisual.GetOffsetToCenter();
                viewport.X = center.X - viewport.Width / 2;
                viewport.Y = center.Y - viewport.Height / 2;

                MapVisual.TransitionToViewport(viewport, Equations.InverseTriangle, TimeSpan.FromMilliseconds(700), true, true);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ResourceStrings.GetDecodedString(31133), ex);
            }
        }

        private void FitToView_OnCommand(object sender, ExecutedRoutedEventArgs e)
        {
            FitToView();
        }

        private void FitToView()
        {
            Rect contentBounds = MapVisual.GetContentBounds();

            // Fits all content plus 20 units on every side, animated over 700 ms.
            MapVisual.TransitionToViewport(contentBounds.GetInflated(20),
                Equations.InverseTriangle, TimeSpan.FromMilliseconds(700), true, true);
        }

        #endregion Zoom commands

        #region Keyboard and scrolling

        private void ScrollViewer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var focusedTextBox = Keyboard.FocusedElement as TextBox;
            // Text editors receive all keys untouched.
            if (focusedTextBox != null || Keyboard.FocusedElement is RichTextBox)
            {
                return;
            }

            // Page Up and Page Down are always swallowed; Home and End are swallowed only without
            // modifier keys.
            if (e.Key.IsEqualToAny(Key.Prior, Key.Next))
            {
                e.Handled = true;
                return;
            }

            if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                return;

            if (e.Key.IsEqualToAny(Key.Home, Key.End, Key.Prior, Key.Next))
            {
                e.Handled = true;
            }
        }

        private void Nodes_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Only text-box requests that carry a target rectangle pass through; every other
            // bring-into-view request is marked handled.
            var textBox = e.TargetObject as TextBoxBase;
            if (textBox != null && !e.TargetRect.IsEmpty)
                return;

            e.Handled = true;
        }

        /// <summary>
        /// Makes the nodes visible.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        /// <param name="margin">The margin.</param>
        /// <param name="animationDurationInSeconds">The animationDurationInSeconds.</param>
        public void MakeVisible(IEnumerable<TopicNode> nodes, double margin, double animationDurationInSeconds = MAKE_VISIBLE_ANIMATION_DURATION)
        {
            // The work waits for layout, and failures are rethrown wrapped with the original as
            // inner exception.
            Action action = () =>
                {
                    try
                    {
                        DoMakeVisible(nodes, margin, animationDurationInSeconds);
                    }
                    catch (Exception ex)
                    {
                        throw new ApplicationException("Making map visibale failed. ", ex);
                    }
                };

            MapVisual.CheckAndExecuteAfterLayoutFinished(action, this, "Make visible operation");
        }

        private void DoMakeVisible(IEnumerable<TopicNode> nodes, double margin, double animationDurationInSeconds)
        {
            // Before the control is loaded the request is parked and replayed on first load with
            // the default duration, replacing any other parked action.
            if (!IsLoaded)
            {
                _onLoadedAction = () => MakeVisible(nodes, margin, MAKE_VISIBLE_ANIMATION_DURATION);
                return;
            }

            if (MapVisual == null)
                return;

            Rect bounds = Rect.Empty;

            // Hidden nodes add no bounds; if none is visible nothing scrolls.
            foreach (TopicNode node in nodes.Where
                (n => MapVisual.IsTopicNodeVisible(n)))
            {
                bounds.Union(MapVisual.GetBoundsOfTopic(node));
            }

            if (bounds.IsEmpty)
                return;

            MapVisual.MakeVisible(bounds.GetInflated(margin), false, animationDurationInSeconds);
        }

        /// <summary>
        /// Scrolls the map so that the node shows, once the layout has finished.
        /// </summary>
        public void BringOnMapListToView(TopicNode node)
        {
            // Uses a 20 unit margin and the default animation duration.
            MakeVisible(new[] { node }, 20);
        }

        /// <summary>
        /// Centers the view on the specified node.
        /// </summary>
        /// <param name="node"></param>
        public void CenterInView(TopicNode node)
        {
            // Parked until first load like DoMakeVisible, but without waiting for layout; a node
            // with no visual yet is not centered.
            if (!IsLoaded)
            {
                _onLoadedAction = () => CenterInView(node);
                return;
            }

            if (MapVisual != null)
            {
                var visual = MapVisual.TryGetTopicNodeVisual(node);
                if (visual != null)
                    MapVisual.CenterInView(visual);
            }
        }

        #endregion Keyboard and scrolling

        #region Focus

        private void FocusTopic_CmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // CanExecute ensures a selection exists; the first selected node becomes the focus
            // target.
            TopicNode focusNode = SelectedNodes.First();
            using (UndoManager.BeginGroup(focusNode))
            {
                // Keeps expanded every node inside the selected subtrees and every ancestor of a
                // selected node.
                TopicNode[] nodesToExpand = SelectedNodes.SelectMany(n => n.AllTopicNodesIncludingSelf)
                    .Union(SelectedNodes.SelectMany(n => n.ParentHierarchy))
                    .Distinct()
                    .ToArray();

                // Every other node with children is collapsed, all in one undo group with the
                // expansions.
                foreach (TopicNode node in Map.AllTopicNodes.Where(n => n.HasChildren).Except(nodesToExpand))
                {
                    node.IsExpanded = false;
                }

                foreach (TopicNode node in nodesToExpand)
                {
                    node.IsExpanded = true;
                }
            }
            FocusOnTopic(focusNode);
        }

        public void FocusOnTopic(TopicNode node)
        {
            // Hidden nodes are rejected with an exception before anything is queued.
            if (node.IsHidden)
                throw new ApplicationException("Cannot focus on hidden node");

            Action action = () =>
                                {
                                    try
                                    {
                                        DoFocusOnTopic(node);
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new ApplicationException("Focus on topic failed. ", ex);
                                    }
                                };

            MapVisual.CheckAndExecuteAfterLayoutFinished(action, this, "Make visible operation");
        }

        private void DoFocusOnTopic(TopicNode node)
        {
            if (MapVisual == null)
                return;

            // focusBounds covers only the node, while bounds covers the node's visible subtree.
            Rect focusBounds = GetBounds(new[] { node });
            Rect bounds = GetBounds(node.AllVisibleTopicNodesIncludingSelf.ToArray());
            Rect viewport = MapVisual.Viewport;

            var zoom = ZoomFactor;
            Vector vector;
            double additionalZoom;
            MapVisual.CalculateViewportChange(bounds, true, false, out vector, out additionalZoom, null, null, false);
            // When fitting the subtree would zoom out, the reduced zoom is used, but never below
            // 1; the viewport is then scaled by 1/zoom into map units.
            if (additionalZoom < 0)
            {
                zoom = Math.Max(1, ZoomFactor + additionalZoom);
            }

            viewport.Scale(1 / zoom, 1 / zoom);

            Rect boundsWithFocus;
            // A subtree smaller than the viewport is centered: a 400 × 300 subtree at (100, 100)
            // in an 800 × 600 viewport gives a rectangle at (-100, -50).
            if (bounds.Width < viewport.Width && bounds.Height < viewport.Height)
            {
                //move, no zoom
                var allW = viewport.Width - bounds.Width;
                var allH = viewport.Height - bounds.Height;
                boundsWithFocus = new Rect(bounds.X - allW / 2, bounds.Y - allH / 2,
                    viewport.Width, viewport.Height);
            }
            else
            {
                // A larger subtree is centered, then shifted so the node plus a 20 unit margin
                // stays inside the viewport on every side.
                var center = bounds.GetCenter();
                boundsWithFocus = new Rect(center.X - viewport.Width / 2, center.Y - viewport.Height / 2,
                    viewport.Width, viewport.Height);

                var inflatedFocus = focusBounds.GetInflated(20);

                if (inflatedFocus.X < boundsWithFocus.X)
                {
                    //go left
                    boundsWithFocus.X = focusBounds.X;
                }
                if (inflatedFocus.Y < boundsWithFocus.Y)
                {
                    //go up
                    boundsWithFocus.Y = focusBounds.Y;
                }

                //so right side is visible
                if (inflatedFocus.Right > boundsWithFocus.Right)
                {
                    boundsWithFocus.X += Math.Abs(boundsWithFocus.Right - inflatedFocus.Right);
                }

                if (inflatedFocus.Bottom > boundsWithFocus.Bottom)
                {
                    boundsWithFocus.Y += Math.Abs(boundsWithFocus.Bottom - inflatedFocus.Bottom);
                }
            }

            MapVisual.MakeVisible(boundsWithFocus, true, CenterInViewAnimationDuration);
        }

        private void FocusTopic_CmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only with a selection, which FocusTopic_CmdExecuted needs for its first
            // node.
            e.CanExecute = SelectedNodes.IsEmpty() == false;
        }

        private void CollapseMap_CmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (Map == null)
                return;

            // All collapse and expand changes form one undo group.
            using (UndoManager.BeginGroup(Map))
            {
                // Collapses each child of the root that has subtopics, and its visible
                // grandchildren that have subtopics, while the root stays expanded.
                foreach (TopicNode item in Map.RootTopic.SubTopics.Where(
                    n => n.HasSubTopics))
                {
                    if (item.HasSubTopics)
                        item.IsExpanded = false;

                    foreach (var subItem in item.SubTopics.Where(_ => !_.IsHidden && _.HasSubTopics))
                    {
                        subItem.IsExpanded = false;
                    }
                }
                Map.RootTopic.IsExpanded = true;

                // Suspension stops the reselection from queueing a scroll, so only
                // FocusAndCenterRoot moves the view.
                using (BeginLayoutSuspension())
                {
                    SelectExclusively(Map.RootTopic);
                }

                FocusAndCenterRoot();
            }
        }

        /// <summary>
        /// Focuses this map view.
        /// Should focus first on the selected node, otherwise scrolling is not possible by cursor key.
        /// </summary>
        public void SetFocusForMapView()
        {
            // Queued on the Dispatcher so focus moves after the current work finishes.
            Dispatcher.BeginInvoke(new Action(FocusSelectionOrMap));
        }

        private void FocusSelectionOrMap()
        {
            // Unless exactly one node is selected, the map itself gets focus; per the summary
            // above, focusing the node is what lets the cursor keys scroll.
            if (SelectedNodes.Count() != 1)
            {
                MapVisual.Focus();
                return;
            }

            TopicNodeVisual visual = MapVisual.TryGetTopicNodeVisual(SelectedNodes.First());
            if (visual == null)
            {
                // If the selected node has no visual yet, focusing waits for layout.
                MapVisual.CheckAndExecuteAfterLayoutFinished(FocusSelectedNodeAfterLayout, null, null);
                return;
            }

            visual.FocusNode();
        }

        private void FocusSelectedNodeAfterLayout()
        {
            try
            {
                // Reads the selection again after layout, since it may have changed while waiting.
                TopicNode node = SelectedNodes.FirstOrDefault();
                if (node == null)
                    return;

                TopicNodeVisual visual = MapVisual.TryGetTopicNodeVisual(node);
                if (visual != null)
                    visual.FocusNode();
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ResourceStrings.GetDecodedString(31050), ex);
            }
        }

        #endregion Focus

        #region Search

        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public ITopicNodeVisual GetTopicNodeVisual(ITopicNode node)
        {
            // Arguments that are not TopicNode instances are passed on as null.
            return MapVisual.GetVisualOfTopicNode(node as TopicNode);
        }

        internal bool CanNavigateToSearchResult(SearchResultDescriptor searchResult)
        {
            // Only topic search results are accepted, and their source Topic must belong to a node
            // of this map; the comparison is by reference.
            if (searchResult.SearchCategory != SearchCategory.Topics)
                return false;

            if (!(searchResult.SourceObject is Topic))
                return false;

            return Map.RootTopic.AllTopicNodesIncludingSelf.FirstOrDefault(n => n.Topic == searchResult.SourceObject) != null;
        }

        internal void NavigateToSearchResult(SearchResultDescriptor searchResult)
        {
            if (searchResult.SearchCategory != SearchCategory.Topics)
                return;

            if (!(searchResult.SourceObject is Topic))
                return;

            TopicNode node = Map.RootTopic.AllTopicNodesIncludingSelf.FirstOrDefault(n => n.Topic == searchResult.SourceObject);
            if (node == null)
                return;

            // Runs after layout: selects the node, scrolls to it and highlights the match, doing
            // nothing if the visual is gone.
            Action action = () =>
                {
                    try
                    {
                        if (MapVisual == null)
                            return;

                        TopicNodeVisual visual = MapVisual.GetTopicNodeVisual(node);
                        if (visual == null)
                            return;

                        SelectExclusively(node);
                        ScrollToSelection();
                        visual.HighlightSearchResult(searchResult);
                    }
                    catch (Exception ex)
                    {
                        throw new ApplicationException(ResourceStrings.GetDecodedString(30764), ex);
                    }
                };

            MapVisual.CheckAndExecuteAfterLayoutFinished(action, null, null);
        }

        public void PreviewNavigateToNode(TopicNode topicNode, Action navigateOK)
        {
            // Expands every collapsed ancestor, then calls navigateOK once layout has finished.
            foreach (TopicNode parent in topicNode.ParentHierarchy)
            {
                if (parent.IsExpanded)
                    continue;

                parent.IsExpanded = true;
            }

            MapVisual.CheckAndExecuteAfterLayoutFinished(navigateOK, null, null);
        }

        #endregion Search

        #region Thumbnail

        public void UpdateThumbnailImage()
        {
            // Renders at 96 dpi with a 20 unit margin and stores the PNG bytes on the map.
            using (var stream = new MemoryStream())
            {
                GetThumbnailImage(stream, MAP_THUMBNAIL_MAX_SIZE, 96d, 20);
                Map.ThumbnailImageData = stream.ToArray();
            }
        }

        public void GetThumbnailImage(Stream stream, int maxDimension, double dpi, int mapContentMargin)
        {
            // Breaks into an attached debugger when the visual is not visible.
            if (!MapVisual.IsVisible && Debugger.IsAttached)
                Debugger.Break();

            // Adorners are turned off and the selection cleared, so neither highlights nor
            // adorners appear in the image; both are restored in the finally block.
            MapVisual.SetTopicAdornersStatus(false, false);

            TopicNode[] selectedNodes = SelectedNodes.ToArray();
            TopicNode[] selectedLinkLines = Map.LinkLines.Where(n => n.IsSelected).ToArray();

            // Suspension stops the selection clear and restore from queueing an automatic scroll.
            using (BeginLayoutSuspension())
            {
                ClearSelection();

                double dpiX = dpi;
                double dpiY = dpi;
                // A NaN dpi means the system DPI is used on both axes.
                if (double.IsNaN(dpi))
                {
                    dpiX = DpiHelper.SystemDpiX;
                    dpiY = DpiHelper.SystemDpiY;
                }

                Rect bounds = MapVisual.GetContentBounds();
                if (!double.IsNaN(mapContentMargin))
                    bounds.Inflate(mapContentMargin, mapContentMargin);

                Size size = bounds.Size;
                // One unit is added on each axis, and the longer side is scaled to maxDimension:
                // content 2000 × 1000 with margin 20 gives 2041 × 1041, scale 1024 / 2041 ≈ 0.50,
                // and so 1024 × about 522.
                double width = size.Width + 1d;
                double height = size.Height + 1d;
                double scale = 1d;
                if (!double.IsNaN(maxDimension))
                {
                    if (width >= height && width > maxDimension)
                        scale = maxDimension / width;
                    else if (height > width && height > maxDimension)
                        scale = maxDimension / height;
                }

                width *= scale;
                height *= scale;
                // Converts from 96-per-inch units to pixels at the chosen DPI; at 192 dpi 1024
                // becomes 2048.
                width = width / 96d * dpiX;
                height = height / 96d * dpiY;

                var transform = new TransformGroup();
                // Children of a TransformGroup apply in order, so the content is moved to the
                // origin first and then scaled.
                transform.Children.Add(new TranslateTransform(-bounds.X, -bounds.Y));
                transform.Children.Add(new ScaleTransform(scale, scale));
                MapVisual.RenderTransform = transform;

                // The current scaling mode is saved so the finally block can restore it after
                // high-quality rendering.
                BitmapScalingMode scalingMode = RenderOptions.GetBitmapScalingMode(MapVisual);
                RenderOptions.SetBitmapScalingMode(MapVisual, BitmapScalingMode.HighQuality);
                UpdateLayout();

                try
                {
                    var bitmap = new RenderTargetBitmap((int)width, (int)height, dpiX, dpiY, PixelFormats.Pbgra32);
                    bitmap.Render(MapVisual);

                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    encoder.Save(stream);
                }
                finally
                {
                    // Undoes every temporary change even when rendering fails: transform,
                    // selection of nodes and link lines, adorners and scaling mode.
                    MapVisual.RenderTransform = null;

                    foreach (TopicNode node in selectedNodes)
                    {
                        node.IsSelected = true;
                    }

                    foreach (TopicNode linkLine in selectedLinkLines)
                    {
                        linkLine.IsSelected = true;
                    }

                    MapVisual.SetTopicAdornersStatus(true, true);
                    RenderOptions.SetBitmapScalingMode(MapVisual, scalingMode);
                    UpdateLayout();
                }
            }
        }

        #endregion Thumbnail

        #region Nested types

        /// <summary>
        /// Disposable counter guard around _layoutSuspensionCount; it never goes below the value it
        /// found, because each instance decrements once for its one increment, as long as Dispose
        /// is called only once.
        /// </summary>
        private class LayoutSuspensionScope : IDisposable
        {
            private readonly MapView _owner;

            internal LayoutSuspensionScope(MapView owner)
            {
                _owner = owner;
                _owner._layoutSuspensionCount++;
            }

            public void Dispose()
            {
                _owner._layoutSuspensionCount--;
            }
        }

        /// <summary>
        /// Key directions used only by neighbour navigation.
        /// </summary>
        private enum NavigationDirection
        {
            Up = 0,
            Down = 1,
            Left = 2,
            Right = 3,
        }

        #endregion Nested types
    }
}
