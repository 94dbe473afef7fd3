/*
 * Wraps one topic's view model as a node in a layout tree and exposes it to the arranger through
 * the `ArrangeItem` interface. The constructor copies persisted layout state from `Topic.View` and
 * geometry from the shape model. For non-boundary nodes it also builds outline polygons, including
 * bridges to attached shapes, and seeds `ContentPolygons` from the view model's cache or from
 * those outlines. During layout, `ApplyDisplacement` shifts `ContentOffset` and `Location`, pushes
 * the shift to descendants and rebuilds the connector. `WriteLayoutState` then stores the results
 * back on the topic view and view model. `Parent` must be assigned before anything that needs the
 * parent connection point or the tree root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using MineTro;
using MineTro.Data;
using MineTro.Gui;
using MineTro.Gui.ViewModel;
using MineTro.Gui.ViewModel.Connectors;
using MineTro.Gui.ViewModel.Shapes;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;

internal class TopicLayoutNode : ArrangeItem
{
    #region Fields

    /// <summary>
    /// Filled by code outside this class; it drives every tree walk here, and walks run in
    /// post-order.
    /// </summary>
    private readonly List<TopicLayoutNode> children = new List<TopicLayoutNode>();

    /// <summary>
    /// Maps each `ConnectionPoints` value to its location on this node's shape. It stays empty
    /// until `UpdateConnectionPointLocations` runs.
    /// </summary>
    private readonly Dictionary<ConnectionPoints, Point> connectionPointLocations = new Dictionary<ConnectionPoints, Point>();

    /// <summary>
    /// Null means no offset has been set yet; the getter reports that as (0,0).
    /// </summary>
    private Point? contentOffset;

    /// <summary>
    /// Starts true so the first read of `BoundaryParent` does the search; later reads reuse the
    /// cached result.
    /// </summary>
    private bool boundaryParentDirty = true;

    private IConnectorModel connector;
    private TopicLayoutNode parent;
    private Point location;
    /// <summary>
    /// Holds the topic id of the layout parent rather than a reference, so it can be persisted and
    /// resolved again later.
    /// </summary>
    private string pushedBy;
    private TopicLayoutNode boundaryParent;
    private IEnumerable<Polygon> offsetOutlines;
    private TopicNode topic;
    private TopicNodeViewModel viewModel;
    private bool isPrepared;
    private ITopicShapeModel shapeModel;
    private Rect hitTestRect;
    private IEnumerable<Polygon> hitTestPolygons;
    private ChildrenConnectionStyle connectionStyle;
    private Point connectionPointInParent;
    private Point endConnectionPoint;
    private IEnumerable<Polygon> outlinePolygons;
    private Polygon shapeOutline;
    private Point center;
    private Rect visualRect;
    private bool offsetChanged;
    private Point manualLocation;
    private double xOffset;
    private double yOffset;
    private bool shouldApplyBaselineOffset;
    private NMList<Polygon> contentPolygons;
    private bool hasBeenMoved;
    private double baselineOffset;
    private double previousLayoutAngle;
    private double layoutAngle;
    private double axisOrientation;
    private Vector previousChildrenDisplacement;
    private Vector previousChildrenDisplacementLeftSide;
    private double previousChildrenHeight;
    private double previousChildrenHeightLeftSide;
    private Vector anchorPointVector;
    private Vector previousAnchorPointVector;

    #endregion

    #region Constructors

    /// <summary>
    /// Creates the list and subscribes the empty-polygon check before the public constructor adds
    /// any polygons to it.
    /// </summary>
    private TopicLayoutNode()
    {
        ContentPolygons = new NMList<Polygon>();
        ContentPolygons.ItemAdding += OnContentPolygonsItemAdding;
    }

    public TopicLayoutNode(TopicNodeViewModel topicNodeVm)
        : this()
    {
        ViewModel = topicNodeVm;
        Topic = topicNodeVm.TopicNode;
        HitTestPolygons = topicNodeVm.TopicShapeModel.HitTestPolygons;
        ShapeModel = topicNodeVm.TopicShapeModel;
        // Needs `Topic` to be assigned first, because `GetEndConnectionPoint` reads the topic's
        // parent and layout group.
        EndConnectionPoint = topicNodeVm.TopicShapeModel.GetConnectionPoint(GetEndConnectionPoint());
        HitTestRect = topicNodeVm.HitTestRect;

        Location = Topic.View.Location;
        ShouldApplyBaselineOffset = Topic.View.ShouldApplyBaselineOffset;

        ManualLocation = Topic.View.ManualLocation;
        HasBeenMoved = Topic.View.LayoutState.HasBeenMoved;
        BaselineOffset = Topic.View.LayoutState.BaselineOffset;
        pushedBy = Topic.View.LayoutState.PushedByNode;
        Offset = Topic.View.LayoutState.Offset;
        PreviousLayoutAngle = Topic.View.ChildrenLayoutState.PreviousLayoutAngle;
        LayoutAngle = Topic.View.TopicNodeStyle.LayoutStyle.LayoutAngle;
        AxisOrientation = Topic.View.AxisLayoutSettings.AxisOrientation;
        PreviousChildrenDisplacement = Topic.View.PreviousChildrenDisplacement;
        PreviousChildrenDisplacementLeftSide = Topic.View.PreviousChildrenDisplacementLeftSide;
        PreviousChildrenHeight = Topic.View.PreviousChildrenHeight;
        PreviousChildrenHeightLeftSide = Topic.View.PreviousChildrenHeightLeftSide;

        // Only child topics get a connection style, taken from the parent's children style. A root
        // keeps the enum default.
        if (Topic.ParentTopicNode != null)
        {
            ConnectionStyle = Topic.ParentTopicNode.View.TopicNodeStyle.ConnectionStyle.ChildrenConnectionStyle;
        }

        // Boundary nodes stop here, leaving outline, content polygons and connection point
        // locations unset. `ApplyBoundaryShape` and `GetHitTestPolygons` handle them separately.
        if (Topic.IsBoundary)
        {
            return;
        }

        // Takes the first hit-test polygon as the shape outline. An empty collection makes `First`
        // throw.
        ShapeOutline = GetHitTestPolygons().First();
        AnchorPointVector = topicNodeVm.TopicShapeModel.AnchorPointVector;
        OffsetChanged = false;

        VisualRect = topicNodeVm.VisualRect;
        Center = topicNodeVm.TopicShapeModel.Center;
        connector = topicNodeVm.Connector;

        var polygons = new List<Polygon>();
        // Moves every shape polygon by the negative anchor vector, so polygons are local to the
        // anchor point; the first one is treated as this node's own shape.
        polygons.AddRange(topicNodeVm.TopicShapeModel.Polygons.Select(e => e.GetTranslatedPolygon(-AnchorPointVector, true)));

        Polygon ownPolygon = polygons.First();

        // `Parent` is still unassigned while the constructor runs, so the orientation used here is
        // 0.
        double parentAxisOrientation = Parent == null ? 0d : Parent.AxisOrientation;

        Vector parentAxisDirection = new Vector(1, 0).Rotate(-parentAxisOrientation).Round(9);
        Vector parentOrthogonalAxisDirection = new Vector(0, 1).Rotate(-parentAxisOrientation).Round(9);

        // Callout polygons, bridged to this node's shape where they do not overlap it
        foreach (TopicNodeViewModel childNodeVm in topicNodeVm.ChildNodeViewModels.Where(e => e.TopicNode.IsShape && !e.TopicNode.View.IgnoreShapeInLayout))
        {
            TopicNodeViewModel childVm = childNodeVm;
            // Places each shape child's polygons in this node's anchor-local frame: the child's
            // location, less the child's anchor, less this node's anchor. Cloning keeps the pinned
            // flag off the shape model's own polygons.
            List<Polygon> childPolygons = childVm.TopicShapeModel.Polygons
                .Select(e => e.GetTranslatedPolygon(childVm.TopicNode.View.Location.ToVector() - childVm.TopicShapeModel.AnchorPointVector - AnchorPointVector, true).ClonePolygon())
                .ToList();

            // Iterates over a snapshot, because bridge polygons are added to `childPolygons`
            // inside the loop.
            foreach (Polygon pg in childPolygons.ToArray())
            {
                PolygonArranger.SetPinned(pg, true);

                Polygon clippedPolygon = null;

                // A shape polygon that already overlaps this node's shape needs no bridge.
                // Otherwise a quad is built across the gap between them.
                if (!WpfGeometry.DoPolygonsOverlap(ownPolygon, pg))
                {
                    // Projects both polygons onto the axis direction. The bridge spans only the
                    // range where the two projections overlap; a NaN intersection means they do
                    // not overlap and no bridge is made.
                    Interval verticalProjection = WpfGeometry.ProjectPolygon(ownPolygon, parentAxisDirection);
                    Interval polygonProjection = WpfGeometry.ProjectPolygon(pg, parentAxisDirection);
                    Interval intervalOverlap = verticalProjection.Intersection(polygonProjection);

                    if (!intervalOverlap.IsNaN)
                    {
                        // Turns the overlap's ends back into points on the axis line. For example,
                        // an overlap of 40..80 along direction (1,0) gives (40,0) and (80,0).
                        var intervalOverlapStart = new Point(intervalOverlap.Min * parentAxisDirection.X,
                                                             intervalOverlap.Min * parentAxisDirection.Y);
                        var intervalOverlapEnd = new Point(intervalOverlap.Max * parentAxisDirection.X,
                                                           intervalOverlap.Max * parentAxisDirection.Y);

                        Point parentPolygonIntersectionStart;
                        Point parentPolygonIntersectionEnd;
                        Point polygonIntersectionStart;
                        Point polygonIntersectionEnd;
                        Point unused;
                        // Casts lines through both ends along the orthogonal direction and records
                        // where they meet each polygon. Only the first hit of each intersection is
                        // kept.
                        WpfGeometry.ConvexPolygonIntersectsLineAt(ownPolygon, intervalOverlapStart, intervalOverlapStart + parentOrthogonalAxisDirection, out parentPolygonIntersectionStart, out unused);
                        WpfGeometry.ConvexPolygonIntersectsLineAt(pg, intervalOverlapStart, intervalOverlapStart + parentOrthogonalAxisDirection, out polygonIntersectionStart, out unused);
                        WpfGeometry.ConvexPolygonIntersectsLineAt(pg, intervalOverlapEnd, intervalOverlapEnd + parentOrthogonalAxisDirection, out polygonIntersectionEnd, out unused);
                        WpfGeometry.ConvexPolygonIntersectsLineAt(ownPolygon, intervalOverlapEnd, intervalOverlapEnd + parentOrthogonalAxisDirection, out parentPolygonIntersectionEnd, out unused);

                        // Ordered own-start, shape-start, shape-end, own-end, so the four points
                        // walk around the quad rather than crossing it.
                        var intersectionPoints = new[]
                                                     {
                                                         parentPolygonIntersectionStart,
                                                         polygonIntersectionStart,
                                                         polygonIntersectionEnd,
                                                         parentPolygonIntersectionEnd
                                                     };

                        Polygon intersectionPolygon = new Polygon(intersectionPoints);

                        // Any NaN point means a line missed one of the polygons, and the bridge is
                        // dropped.
                        if (!intersectionPolygon.Any(e => Double.IsNaN(e.X) || Double.IsNaN(e.Y)))
                        {
                            PolygonArranger.SetPinned(intersectionPolygon, true);
                            DefaultLayoutEngine.SetWindingOrder(intersectionPolygon, true);
                            DefaultLayoutEngine.SetOwner(intersectionPolygon, this);
                            clippedPolygon = intersectionPolygon;
                        }
                    }
                }

                if (clippedPolygon != null)
                {
                    childPolygons.Add(clippedPolygon);
                }
            }

            polygons.AddRange(childPolygons);
        }

        // Outline polygons hold this node's own shape first, then every included shape polygon and
        // its bridge.
        OutlinePolygons = polygons.ToArray();

        // A cached content set from an earlier `WriteLayoutState` is reused as is and marks the
        // node prepared. Otherwise content starts as a copy of the outlines and stays unprepared.
        if (topicNodeVm.CachedContentPolygons != null)
        {
            ContentPolygons.AddRange(topicNodeVm.CachedContentPolygons);
            IsPrepared = true;
        }
        else
        {
            ContentPolygons.AddRange(OutlinePolygons);
        }

        UpdateConnectionPointLocations();
    }

    /// <summary>
    /// Lets null values through untouched. A polygon with no points is logged and the addition is
    /// marked cancelled.
    /// </summary>
    private void OnContentPolygonsItemAdding(object sender, NMList<Polygon>.ItemAddingEventArgs e)
    {
        Polygon polygon = e.Value;

        if (polygon == null)
        {
            return;
        }

        if (polygon.IsEmpty)
        {
            Logger.Shared.Log(LogSeverity.Warning, "Polygon with no points added to OuterPolygonsOffset");
            e.Cancel = true;
        }
    }

    #endregion

    #region Properties

    public TopicNode Topic
    {
        get { return topic; }
        private set { topic = value; }
    }

    public TopicNodeViewModel ViewModel
    {
        get { return viewModel; }
        private set { viewModel = value; }
    }

    public bool IsPrepared
    {
        get { return isPrepared; }
        set { isPrepared = value; }
    }

    public IConnectorModel Connector
    {
        get { return connector; }
    }

    public List<TopicLayoutNode> Children
    {
        get { return children; }
    }

    public IEnumerable<TopicLayoutNode> CalloutChildren
    {
        get { return Children.Where(e => e.Topic.IsCallout); }
    }

    public IEnumerable<TopicLayoutNode> FloatingChildren
    {
        get { return Children.Where(e => e.Topic.IsFloatingTopic); }
    }

    /// <summary>
    /// The setter also resolves where this node attaches to its parent. It needs a non-null value
    /// and a parent view model, because it reads both straight away.
    /// </summary>
    public TopicLayoutNode Parent
    {
        get { return parent; }
        set
        {
            parent = value;
            ConnectionPointInParent = ViewModel.ParentViewModel.TopicShapeModel.GetConnectionPoint(Parent.GetConnectionPointFor(Topic));
        }
    }

    private ITopicShapeModel ShapeModel
    {
        get { return shapeModel; }
        set { shapeModel = value; }
    }

    public Rect HitTestRect
    {
        get { return hitTestRect; }
        set { hitTestRect = value; }
    }

    private IEnumerable<Polygon> HitTestPolygons
    {
        get { return hitTestPolygons; }
        set { hitTestPolygons = value; }
    }

    private ChildrenConnectionStyle ConnectionStyle
    {
        get { return connectionStyle; }
        set { connectionStyle = value; }
    }

    private Point ConnectionPointInParent
    {
        get { return connectionPointInParent; }
        set { connectionPointInParent = value; }
    }

    private Point EndConnectionPoint
    {
        get { return endConnectionPoint; }
        set { endConnectionPoint = value; }
    }

    public IEnumerable<Polygon> OutlinePolygons
    {
        get { return outlinePolygons; }
        set { outlinePolygons = value; }
    }

    public Polygon ShapeOutline
    {
        get { return shapeOutline; }
        private set { shapeOutline = value; }
    }

    /// <summary>
    /// Reads `ShapeOutline`, which boundary nodes never set.
    /// </summary>
    public Rect OutlineBounds
    {
        get { return ShapeOutline.GetBounds(); }
    }

    public Size HitTestSize
    {
        get { return HitTestRect.Size; }
    }

    #region Position

    public Point Center
    {
        get { return center; }
        set { center = value; }
    }

    public Rect VisualRect
    {
        get { return visualRect; }
        set { visualRect = value; }
    }

    public Point ContentOffset
    {
        // Reads as (0,0) when no offset has been set yet.
        get { return contentOffset.GetValueOrDefault(); }
        set
        {
            // Because the backing field is nullable, the first assignment always counts as a
            // change, even to (0,0). That first assignment sets `OffsetChanged`.
            if (contentOffset != value)
            {
                contentOffset = value;
                OffsetChanged = true;
            }
        }
    }

    public bool OffsetChanged
    {
        get { return offsetChanged; }
        set { offsetChanged = value; }
    }

    #endregion

    #region Translations

    public Point RelativeLocation
    {
        get
        {
            // Boundary nodes always sit at the origin.
            if (Topic.IsBoundary)
            {
                return new Point(0, 0);
            }

            // Converts the anchor-based location to the shape's top-left frame. For example,
            // location (120,40) with anchor (20,10) gives (100,30).
            return Location - AnchorPointVector;
        }
    }

    internal Point ManualLocation
    {
        get { return manualLocation; }
        set { manualLocation = value; }
    }

    public Point Location
    {
        get { return location; }
        set { location = value; }
    }

    public double OffsetX
    {
        get { return xOffset; }
        set { xOffset = value; }
    }

    public double OffsetY
    {
        get { return yOffset; }
        set { yOffset = value; }
    }

    #endregion

    public bool ShouldApplyBaselineOffset
    {
        get { return shouldApplyBaselineOffset; }
        private set { shouldApplyBaselineOffset = value; }
    }

    public NMList<Polygon> ContentPolygons
    {
        get { return contentPolygons; }
        set { contentPolygons = value; }
    }

    public ArrangeItem LayoutParent
    {
        get
        {
            // Resolves the stored id by searching from the tree root. It returns null when no id
            // is stored or no node in the tree has it.
            if (string.IsNullOrEmpty(pushedBy))
            {
                return null;
            }

            return GetRootNode().FindNodeById(pushedBy);
        }
        set
        {
            if (value == null)
            {
                pushedBy = null;
                return;
            }

            // Stores only the topic id. Passing any `ArrangeItem` that is not a `TopicLayoutNode`
            // makes the cast throw `InvalidCastException`.
            pushedBy = ((TopicLayoutNode)value).Topic.Id;
        }
    }

    public bool HasBeenMoved
    {
        get { return hasBeenMoved; }
        set { hasBeenMoved = value; }
    }

    public double BaselineOffset
    {
        get { return baselineOffset; }
        set { baselineOffset = value; }
    }

    public IEnumerable<TopicNode> TopicNodes
    {
        get { return DefaultTopicChildren.Select(e => e.Topic); }
    }

    public IEnumerable<TopicLayoutNode> DefaultTopicChildren
    {
        get { return Children.Where(e => e.Topic.IsDefaultTopicType); }
    }

    #region Axis

    public Vector Offset
    {
        get { return new Vector(OffsetX, OffsetY); }
        set
        {
            OffsetX = value.X;
            OffsetY = value.Y;
        }
    }

    public double PreviousLayoutAngle
    {
        get { return previousLayoutAngle; }
        set { previousLayoutAngle = value; }
    }

    public double LayoutAngle
    {
        get { return layoutAngle; }
        set { layoutAngle = value; }
    }

    public double AxisOrientation
    {
        get { return axisOrientation; }
        private set { axisOrientation = value; }
    }

    public Vector PreviousChildrenDisplacement
    {
        get { return previousChildrenDisplacement; }
        set { previousChildrenDisplacement = value; }
    }

    public Vector PreviousChildrenDisplacementLeftSide
    {
        get { return previousChildrenDisplacementLeftSide; }
        set { previousChildrenDisplacementLeftSide = value; }
    }

    public double PreviousChildrenHeight
    {
        get { return previousChildrenHeight; }
        set { previousChildrenHeight = value; }
    }

    public double PreviousChildrenHeightLeftSide
    {
        get { return previousChildrenHeightLeftSide; }
        set { previousChildrenHeightLeftSide = value; }
    }

    public Vector ChildrenDisplacement
    {
        // Where the right-side children begin, measured from this node's children origin.
        get { return CalculateExpansion(Topic.View.AxisLayoutSettings.ChildrenOrigin); }
    }

    /// <summary>
    /// Distance between this node and its children nodes
    /// </summary>
    internal double ChildSpacing
    {
        get
        {
            // Uses the larger of the two distances. For example, a children offset of 30 and a
            // repel distance of 20 give 30.
            return Math.Max(
                Topic.View.TopicNodeStyle.LayoutStyle.ChildrenOffset,
                Topic.View.TopicNodeStyle.LayoutStyle.RepelDistance);
        }
    }

    public Vector LeftChildrenDisplacement
    {
        get { return CalculateExpansion(Topic.View.LeftSideAxisLayoutSettings.ChildrenOrigin); }
    }

    private Point ConnectionPointInParentDerivedFromViewModel
    {
        // For a child topic this is the parent's anchor point for the side it lies on. A root uses
        // its own settings, which yields the point a connector ends at on this shape.
        get
        {
            TopicNode parentTopicNode = Topic.ParentTopicNode;

            if (parentTopicNode != null)
            {
                if (!Topic.View.IsInSecondLayoutGroup)
                {
                    return Topic.ParentTopicNode.View.AxisLayoutSettings.AnchorPoint;
                }
                return Topic.ParentTopicNode.View.LeftSideAxisLayoutSettings.AnchorPoint;
            }

            if (!Topic.View.IsInSecondLayoutGroup)
            {
                return Topic.View.AxisLayoutSettings.AnchorPoint;
            }
            return Topic.View.LeftSideAxisLayoutSettings.AnchorPoint;
        }
    }

    public Vector AnchorPointVector
    {
        get { return anchorPointVector; }
        private set { anchorPointVector = value; }
    }

    #endregion

    internal TopicLayoutNode BoundaryParent
    {
        // Searches only this node and its descendants, not the whole tree. The result, null
        // included, is cached for the rest of the node's life.
        get
        {
            if (boundaryParentDirty)
            {
                TopicNode boundary = Topic.Boundary;
                if (boundary != null)
                {
                    boundaryParent = FindNodeById(boundary.Id);
                }
                else
                {
                    boundaryParent = null;
                }

                boundaryParentDirty = false;
            }

            return boundaryParent;
        }
    }

    public IEnumerable<TopicLayoutNode> DefaultTypeChildren
    {
        get { return Children.Where(e => e.Topic.IsDefaultTopicType); }
    }

    /// <summary>
    /// Yields in post-order: each child's subtree first, then this node last.
    /// </summary>
    public IEnumerable<TopicLayoutNode> Descendants
    {
        get
        {
            foreach (TopicLayoutNode child in Children)
            {
                foreach (TopicLayoutNode descendant in child.Descendants)
                {
                    yield return descendant;
                }
            }

            yield return this;
        }
    }

    private Vector PreviousAnchorPointVector
    {
        get { return previousAnchorPointVector; }
        set { previousAnchorPointVector = value; }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Rebuilds the full table from the current shape model, one entry per `ConnectionPoints`
    /// value, so no stale locations remain after the shape changes.
    /// </summary>
    private void UpdateConnectionPointLocations()
    {
        connectionPointLocations.Clear();
        foreach (ConnectionPoints connectionPoint in Enum.GetValues(typeof(ConnectionPoints)))
        {
            connectionPointLocations.Add(connectionPoint, ViewModel.TopicShapeModel.GetConnectionPointForChildrenOrigin(connectionPoint));
        }
    }

    public void MarkPrepared()
    {
        if (IsPrepared)
        {
            return;
        }

        IsPrepared = true;
    }

    /// <summary>
    /// Only valid on a boundary node with a parent set; other nodes throw. The parent's current
    /// content is handed to the boundary shape first. Only then is it replaced by the single
    /// boundary polygon, moved into the parent's anchor-local frame. Clearing before the update
    /// would lose that input.
    /// </summary>
    public void ApplyBoundaryShape()
    {
        if (!Topic.IsBoundary)
        {
            throw new NotSupportedException(ResourceStrings.GetDecodedString(21929));
        }

        BoundaryShapeModel boundaryShape = ShapeModel as BoundaryShapeModel;
        if (boundaryShape == null)
        {
            return;
        }

        boundaryShape.UpdateContentPolygons(Parent.ContentPolygons, Parent.AnchorPointVector);
        Parent.ContentPolygons.Clear();
        Parent.ContentPolygons.Add(boundaryShape.BoundaryPolygon.GetTranslatedPolygon(-Parent.AnchorPointVector, false));
    }

    public void UpdateConnector()
    {
        // A root topic has no connector, and any connector it already holds is kept.
        if (Topic.ParentTopicNode == null)
        {
            return;
        }

        connector = BuildConnector();
    }

    /// <summary>
    /// Returns null for topic types that have no connector. Otherwise it fills the connector's end
    /// points from this node's current connection points.
    /// </summary>
    public IConnectorModel BuildConnector()
    {
        IConnectorModel newConnector = CreateConnector();

        if (newConnector != null)
        {
            Point startPoint = GetStartPoint();
            Point endPoint = GetEndPoint();
            newConnector.ParentTopicNode = Topic.ParentTopicNode;
            newConnector.EndConnectionPointId = GetEndConnectionPoint();
            newConnector.StartPoint = startPoint;
            newConnector.EndPoint = endPoint;
            newConnector.PerferEndVector = ViewModel.TopicShapeModel.PerferConnectorConnectInVector;

            // Counts the connector's polygons for performance tracking only. This enumerates the
            // polygons once more.
            PerformanceWatch.IncreaseCount("Polygon-Hit-Test", newConnector.GetPolygons().Count());
        }

        return newConnector;
    }

    private IConnectorModel CreateConnector()
    {
        // Only plain topics and callouts get connectors.
        bool hasConnector = Topic.TopicNodeType.IsEqualToAny(new[] { TopicNodeType.Topic, TopicNodeType.Callout });
        if (!hasConnector)
        {
            return null;
        }

        // Callouts are checked before the connection style, so they always get a callout connector
        // whatever the parent's style.
        if (Topic.IsCallout)
        {
            return new CalloutConnector
                       {
                           CalloutNode = this,
                           ParentNode = Parent,
                       };
        }

        switch (ConnectionStyle)
        {
            case ChildrenConnectionStyle.ConnectionStyleCurvedHorizontal:
                return new TopicConnectorGeometry
                           {
                               TopicNode = Topic,
                           };
            case ChildrenConnectionStyle.ConnectionStyleCurvedRadial:
                return new ConnectorBase
                           {
                               TopicNode = Topic,
                           };
            case ChildrenConnectionStyle.ConnectionStyleOrthogonal:
                return new ElbowConnector
                           {
                               TopicNode = Topic,
                           };
            case ChildrenConnectionStyle.ConnectionStylePolyline:
                return new PolylineConnectorGeometry
                           {
                               TopicNode = Topic,
                           };
            case ChildrenConnectionStyle.ConnectionStyleStraight:
            // Straight style and any unlisted style both fall back to the arrow builder.
            default:
                return new ArrowGeometryBuilder
                           {
                               TopicNode = Topic,
                           };
        }
    }

    internal ConnectionPoints GetConnectionPointFor(TopicNode childTopic)
    {
        // Children in the second layout group attach at the left-side children origin. All others
        // attach at the main origin.
        Point childrenOrigin = childTopic.View.IsInSecondLayoutGroup
                                   ? Topic.View.LeftSideAxisLayoutSettings.ChildrenOrigin
                                   : Topic.View.AxisLayoutSettings.ChildrenOrigin;

        return (ConnectionPoints)FindIndexOfConnectionPoint(childrenOrigin);
    }

    internal ConnectionPoints GetEndConnectionPoint()
    {
        return (ConnectionPoints)FindIndexOfConnectionPoint(ConnectionPointInParentDerivedFromViewModel);
    }

    protected Point GetStartPoint()
    {
        // Expresses the parent's connection point in this node's frame. For example, parent point
        // (200,50) with relative location (100,30) gives (100,20).
        return ConnectionPointInParent - RelativeLocation.ToVector();
    }

    protected Point GetEndPoint()
    {
        return EndConnectionPoint;
    }

    /// <summary>
    /// Marks the node unprepared again and resets content to the bare outlines, discarding earlier
    /// merges such as the boundary polygon.
    /// </summary>
    public void Invalidate()
    {
        IsPrepared = false;
        RebuildContentPolygons();
    }

    internal void RebuildContentPolygons()
    {
        ContentPolygons.Clear();

        // Boundary nodes have no outlines, so their content is left empty.
        if (OutlinePolygons != null)
        {
            ContentPolygons.AddRange(OutlinePolygons);
        }
    }

    public IEnumerable<Polygon> GetReadyContentPolygons()
    {
        // Content is only handed out after `MarkPrepared`, or after construction from cached
        // polygons. Otherwise this breaks into an attached debugger and throws.
        if (!IsPrepared)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

            throw new ApplicationException(ResourceStrings.GetDecodedString(21529));
        }

        return ContentPolygons;
    }

    public IEnumerable<Polygon> GetTranslatedContentPolygons(Vector offset)
    {
        // The query is deferred, so it reflects `ContentPolygons` at enumeration time, not at call
        // time.
        return ContentPolygons.Select(e => e.GetTranslatedPolygon(offset, true));
    }

    private TopicLayoutNode FindNodeById(string id)
    {
        // Depth-first search over this node's subtree, returning the first match.
        if (id == Topic.Id)
        {
            return this;
        }

        foreach (TopicLayoutNode child in Children)
        {
            TopicLayoutNode found = child.FindNodeById(id);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    private Vector CalculateExpansion(Point point)
    {
        // Adds the child spacing in the origin's outward direction. For example, East at location
        // (100,25) with spacing 30 gives (130,25). The Center origin returns the location alone.
        int connectionPoint = FindIndexOfConnectionPoint(point);

        Vector unitVector = GetDirectionVector((ConnectionPoints)connectionPoint);
        Vector axisVector = GetAxisVector(point);

        if (connectionPoint == (int)ConnectionPoints.Center)
        {
            return axisVector;
        }

        Vector expansionVector = Vector.Multiply(ChildSpacing, unitVector);

        return axisVector + expansionVector;
    }

    private int FindIndexOfConnectionPoint(Point point)
    {
        // Uses exact equality on the normalised side midpoints. Any other point, such as a corner
        // (1,1), maps to `Center`.
        if (point == new Point(0.0, 0.5))
        {
            return (int)ConnectionPoints.West;
        }

        if (point == new Point(0.5, 0.0))
        {
            return (int)ConnectionPoints.North;
        }

        if (point == new Point(1.0, 0.5))
        {
            return (int)ConnectionPoints.East;
        }

        if (point == new Point(0.5, 1))
        {
            return (int)ConnectionPoints.South;
        }

        return (int)ConnectionPoints.Center;
    }

    internal Vector GetDirectionVector(ConnectionPoints connectionPoint)
    {
        switch (connectionPoint)
        {
            case ConnectionPoints.North:
                return new Vector(0, -1);
            case ConnectionPoints.East:
                return new Vector(1, 0);
            case ConnectionPoints.South:
                return new Vector(0, 1);
            case ConnectionPoints.West:
                return new Vector(-1, 0);
            default:
                // `Center` and any other value have no direction.
                return new Vector(0, 0);
        }
    }

    internal Vector GetAxisVector(Point point)
    {
        int connectionPoint = FindIndexOfConnectionPoint(point);
        return GetConnectionPointLocation(connectionPoint).ToVector();
    }

    internal Vector GetChildrenAxisVector()
    {
        return GetAxisVector(Topic.View.AxisLayoutSettings.ChildrenOrigin);
    }

    internal Point GetConnectionPointLocation(int connectionPoint)
    {
        // Undefined integers fall back to the enum default. The dictionary lookup throws
        // `KeyNotFoundException` if `UpdateConnectionPointLocations` has not run, as for a
        // boundary node before `ApplyDisplacement`.
        ConnectionPoints key = Enum.IsDefined(typeof(ConnectionPoints), connectionPoint)
                                   ? (ConnectionPoints)connectionPoint
                                   : default(ConnectionPoints);

        return connectionPointLocations[key];
    }

    internal IEnumerable<Polygon> GetConnectorPolygons()
    {
        if (connector == null)
        {
            // A node without a connector contributes an empty array rather than null.
            return new Polygon[0];
        }

        return connector.GetPolygons();
    }

    #region Bookkeeping Methods

    /// <summary>
    /// With `applying` set, the persisted layout state is written back. The current layout angle
    /// becomes the next run's previous angle. The content cache, connector, wrapper and anchor
    /// snapshot are written in every case.
    /// </summary>
    internal void WriteLayoutState(bool applying)
    {
        if (applying)
        {
            TopicNodeView topicNodeView = Topic.View;
            topicNodeView.Location = Location;
            topicNodeView.ManualLocation = ManualLocation;
            Topic.View.LayoutState.XOffset = OffsetX;
            Topic.View.LayoutState.YOffset = OffsetY;
            Topic.View.LayoutState.HasBeenMoved = HasBeenMoved;
            Topic.View.LayoutState.BaselineOffset = BaselineOffset;
            Topic.View.LayoutState.PushedByNode = pushedBy;
            Topic.View.ChildrenLayoutState.PreviousLayoutAngle = LayoutAngle;
            Topic.View.PreviousChildrenDisplacement = PreviousChildrenDisplacement;
            Topic.View.PreviousChildrenDisplacementLeftSide = PreviousChildrenDisplacementLeftSide;
            Topic.View.PreviousChildrenHeight = PreviousChildrenHeight;
            Topic.View.PreviousChildrenHeightLeftSide = PreviousChildrenHeightLeftSide;
        }

        // Stores a snapshot array, so later changes to `ContentPolygons` do not alter the cache.
        ViewModel.CachedContentPolygons = ContentPolygons.ToArray();
        ViewModel.Connector = connector;
        if (Topic.IsBoundary)
        {
            BoundaryShapeModel topicShape = ViewModel.TopicShapeModel as BoundaryShapeModel;
            if (topicShape != null)
            {
                VisualRect = topicShape.VisualRect;
            }
        }

        ViewModel.TopicNodeWrapper = this;

        // `ApplyDisplacement` uses this snapshot to cancel anchor movement. Before the first call
        // it is (0,0).
        PreviousAnchorPointVector = AnchorPointVector;
    }

    #endregion

    internal IEnumerable<Polygon> GetOffsetOutlines()
    {
        if (offsetOutlines == null)
        {
            // The deferred query is cached, but its lambda reads `ContentOffset` on each
            // enumeration. It therefore follows later offset changes, while `OutlinePolygons` is
            // captured when the query is built.
            offsetOutlines = OutlinePolygons.Select(e => e.GetTranslatedPolygon(ContentOffset.ToVector(), false));
        }

        return offsetOutlines;
    }

    private IEnumerable<Polygon> GetHitTestPolygons()
    {
        // Boundary nodes read hit-test polygons live from the shape model. Other nodes use the
        // copy taken at construction or at the last `ApplyDisplacement`.
        if (Topic.IsBoundary)
        {
            return ViewModel.TopicShapeModel.HitTestPolygons;
        }

        return HitTestPolygons;
    }

    internal IEnumerable<Polygon> GetTranslatedHitTestPolygons()
    {
        return GetHitTestPolygons().Select(e => e.GetTranslatedPolygon(ContentOffset.ToVector(), true));
    }

    internal Rect GetContentBounds()
    {
        return VisualRect.GetTranslated(ContentOffset.ToVector());
    }

    public TopicLayoutNode GetRootNode()
    {
        // Walks `Parent` links up to the node that has none.
        if (Parent != null)
        {
            return Parent.GetRootNode();
        }

        return this;
    }

    /// <summary>
    /// Visits the parent, grandparent and so on up to the root, never this node. A cancelled
    /// operation stops the walk.
    /// </summary>
    public void VisitUpward(NodeVisitor visitor)
    {
        if (OperationContext.IsCancelled)
        {
            return;
        }

        if (Parent != null)
        {
            visitor(Parent);
            Parent.VisitUpward(visitor);
        }
    }

    /// <summary>
    /// Post-order visit that ends with this node. Cancellation is checked at every node, so a walk
    /// can stop part-way.
    /// </summary>
    public void VisitDescendants(NodeVisitor visitor)
    {
        if (OperationContext.IsCancelled)
        {
            return;
        }

        foreach (TopicLayoutNode child in Children)
        {
            child.VisitDescendants(visitor);
        }

        visitor(this);
    }

    internal void ApplyDisplacement(Vector displacement)
    {
        // The root is centred instead of displaced: its offset moves the hit-test rect's centre to
        // the origin. For example, left 10 and width 100 give x = -60.
        if (Parent == null)
        {
            ContentOffset = new Point(
                -(ViewModel.HitTestRect.Width / 2d + ViewModel.HitTestRect.Left),
                -(ViewModel.HitTestRect.Height / 2d + ViewModel.HitTestRect.Top));
            return;
        }

        // Refreshes the table, hit-test data and end point from the shape model before anything
        // else reads them.
        UpdateConnectionPointLocations();
        HitTestPolygons = ViewModel.TopicShapeModel.HitTestPolygons;
        EndConnectionPoint = ViewModel.TopicShapeModel.GetConnectionPoint(GetEndConnectionPoint());
        HitTestRect = ViewModel.HitTestRect;

        // Cancels any change of the anchor and adds the requested shift. For example, the anchor
        // grows from (20,10) to (30,10) with displacement (5,0), giving (-5,0).
        Vector baseOffset = PreviousAnchorPointVector - ViewModel.TopicShapeModel.AnchorPointVector + displacement;
        PreviousAnchorPointVector = ViewModel.TopicShapeModel.AnchorPointVector;
        ContentOffset += baseOffset;
        Location += baseOffset;

        UpdateConnector();
        ViewModel.Connector = connector;

        // Only the change since the last call is applied to children, and the stored value is
        // advanced by that same change. Repeated calls therefore do not add the same expansion
        // twice.
        Vector leftSideDisplacement = LeftChildrenDisplacement - PreviousChildrenDisplacementLeftSide;
        PreviousChildrenDisplacementLeftSide += leftSideDisplacement;
        Vector rightSideDisplacement = ChildrenDisplacement - PreviousChildrenDisplacement;
        PreviousChildrenDisplacement += rightSideDisplacement;

        Center = ViewModel.TopicShapeModel.Center;

        // Regular children move with their side's expansion change plus this node's base offset.
        // Left-side nodes are recognised by the second layout group.
        foreach (TopicLayoutNode child in Children.Where(e => !e.Topic.IsBoundary && !e.Topic.IsShape && !e.Topic.IsCallout))
        {
            child.VisitDescendants(node =>
                {
                    if (node.Topic.View.IsInSecondLayoutGroup)
                    {
                        node.ContentOffset += leftSideDisplacement + baseOffset;
                        return;
                    }

                    node.ContentOffset += rightSideDisplacement + baseOffset;
                });
        }

        // Shapes and callouts follow the raw displacement only, so they keep their place relative
        // to the content.
        foreach (TopicLayoutNode child in Children.Where(e => e.Topic.IsShape || e.Topic.IsCallout))
        {
            child.VisitDescendants(node => node.ContentOffset += displacement);
        }

        // Shape children must redraw after moving.
        foreach (TopicLayoutNode child in Children.Where(e => e.Topic.IsShape))
        {
            child.ViewModel.TopicShapeModel.InvalidateRender();
        }
    }

    #endregion

    public delegate void NodeVisitor(TopicLayoutNode visitTarget);

    #region ArrangeItem

    /// <summary>
    /// Kept only for the arranger. `WriteLayoutState` does not persist it.
    /// </summary>
    private double unforcedDeltaY;

    ArrangeItem ArrangeItem.Anchor
    {
        // The arranger's anchor is the layout parent, stored as a topic id.
        get { return LayoutParent; }
        set { LayoutParent = value; }
    }

    double ArrangeItem.VerticalRequirement
    {
        get { return OffsetY; }
        set { OffsetY = value; }
    }

    double ArrangeItem.DeltaY
    {
        get { return BaselineOffset; }
        set { BaselineOffset = value; }
    }

    double ArrangeItem.UnforcedDeltaY
    {
        get { return unforcedDeltaY; }
        set { unforcedDeltaY = value; }
    }

    /// <summary>
    /// Nodes already moved are reported to the arranger as ignored for spacing.
    /// </summary>
    bool ArrangeItem.IgnoreForSpacing
    {
        get { return HasBeenMoved; }
        set { HasBeenMoved = value; }
    }

    bool ArrangeItem.BindToTop
    {
        get { return ShouldApplyBaselineOffset; }
    }

    IEnumerable<Polygon> ArrangeItem.GetAssociatedPolygons()
    {
        // Hands the arranger the live content list, not a copy.
        return ContentPolygons;
    }

    #endregion
}
