/*
 * Draws a topic node and lets a selected node be resized by dragging. The class registers every
 * visual part with a NodePartsController, whose layout changes are passed on as a state change.
 * Each render re-checks selection, so a TopicResizer is created while the node is selected and
 * disposed once it is not. One drag opens an undo group at ResizeStarted and disposes it at
 * ResizeCompleted. Between those two events, the first size step fixes an anchor on the opposite
 * edge, and a scroll callback reports how far that anchor has moved on the canvas. Search
 * highlighting is queued on the dispatcher, and search targets are the spelling or image menu
 * items of the selected part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MineTro;
using MineTro.Data;
using MineTro.Gui.View;
using MineTro.Gui.View.NodeParts;
using MineTro.Gui.View.ShapeElement.Resizer;
using MineTro.Gui.ViewModel;
using MineTro.Gui.ViewModel.NodeParts;
using MineTro.Search;
using MineTro.Utils;
using MineTro.Wpf.Controls;

internal class OffscreenNodeVisual : TopicNodePart
{


    /// <summary>
    /// Kept after CreateTextPart so Dispose can detach its two event handlers and the outline
    /// number can read its brush.
    /// </summary>
    private NMRichTextView _richTextView;


    #region resizer
    
    /// <summary>
    /// Exists only while the node is selected and user interaction is enabled; CreateResizer
    /// creates and removes it on each render.
    /// </summary>
    private TopicResizer _topicResizer;



    /// <summary>
    /// Opened at ResizeStarted and disposed at ResizeCompleted, so every size step of one drag
    /// falls inside a single undo group.
    /// </summary>
    private UndoManagerGroup _topicResizerUndo;



    #region TopicResizer

    /// <summary>
    /// Reset at each ResizeStarted and set by the first OnSetSize, so the anchor is chosen once per
    /// drag from the first handle direction.
    /// </summary>
    private bool _topicResizeExpanded = false;
    
	#endregion

    private NodePartsController _partsManager;

    #region Constructors

    ~OffscreenNodeVisual()
    {
    }

    internal NodePartsController PartsManager
    {
        get { return _partsManager; }
        private set { _partsManager = value; }
    }

    /// <summary>
    /// The base constructor may create parts while PartsManager is still null, which makes
    /// CreatePart skip their registration; the loop adds those parts here.
    /// </summary>
    public OffscreenNodeVisual(TopicNodeVisual topicNode, bool initParts = false)
        : base(topicNode, initParts)
    {
        PartsManager = new NodePartsController(this);
        PartsManager.LayoutChanged += PartsManagerOnLayoutChanged;

        foreach (var part in Parts.Keys)
        {
            PartsManager.AddPart(part, Parts[part]);
        }
    }

    /// <summary>
    /// Any layout change among the parts is reported to listeners of this visual as a state change.
    /// </summary>
    private void PartsManagerOnLayoutChanged(object sender, EventArgs eventArgs)
    {
        RaiseStateChanged();
    }

    /// <summary>
    /// Creates the node geometry; a callout without a shape also includes its connector.
    /// </summary>
    /// <returns></returns>
    protected override System.Windows.Media.Geometry CreateGeometry()
    {
        // Only a node without a shape changes the base geometry, and then only when it is a
        // callout that is not embedded.
        if (ViewModel.TopicNode.View.TopicNodeStyle.ShapeStyle.ShapeType == ShapeType.None)
        {
            if (ViewModel.TopicNode.IsCallout && !IsEmbedded)
            {
                // The outline and the callout connector are grouped into one geometry, so hit
                // testing and drawing cover the connector as well.
                if (ViewModel.Connector is CalloutConnector)
                {
                    var retVal = new GeometryGroup();

                    retVal.Children.Add(ViewModel.TopicShapeModel.Geometry);
                    retVal.Children.Add(((CalloutConnector)ViewModel.Connector).GetGeometry());
                    return retVal;
                }



                // When the connector is not a CalloutConnector, the shape outline is used without
                // a connector.
                return ViewModel.TopicShapeModel.Geometry;
            }

        }

        return base.CreateGeometry();
    }

    /// <summary>
    /// Draw main content as transparent
    /// </summary>
    /// <param name="dc"></param>
    /// <param name="geometry"></param>
    protected override void DrawShape(DrawingContext dc, System.Windows.Media.Geometry geometry)
    {
        if (ShapeModel.TopicNode.View.TopicNodeStyle.ShapeStyle.ShapeType == ShapeType.None)
        {
            // With no shape, a transparent rectangle still fills the main content area, because a
            // transparent brush is hit-testable in WPF where a null brush is not.
            dc.DrawRectangle(Brushes.Transparent, null, ShapeModel.MainContentRect);
        }
        base.DrawShape(dc, geometry);
    }

    #endregion

    #region Overrides of TopicNodeVisualBase

    /// <summary>
    /// Creates the part and registers it with the parts manager.
    /// </summary>
    /// <param name="p"></param>
    /// <param name="iNodePart"></param>
    /// <returns></returns>
    protected override FrameworkElement CreatePart(PartsEnum p, INodePart iNodePart)
    {
        var element = base.CreatePart(p, iNodePart);
        // The check is needed because the base constructor can call this before PartsManager is
        // assigned.
        if (PartsManager != null)
            PartsManager.AddPart(p, element);
        return element;
    }

    protected override void RemovePart(PartsEnum p)
    {
        base.RemovePart(p);
        PartsManager.RemovePart(p);
    }

    protected override FrameworkElement CreateTextPart(INodePart iNodePart)
    {
        var nodePart = (NMRichTextModel)iNodePart;
        _richTextView = new NMRichTextView(nodePart);
        _richTextView.OnTextEditModeChanged += RichTextViewOnTextEditModeChanged;
        _richTextView.OnTextUpdated += RichTextViewOnTextUpdated;
        return _richTextView;
    }

    /// <summary>
    /// Updates the shape immediately while the text part is in edit mode.
    /// </summary>
    private void RichTextViewOnTextEditModeChanged(object sender, EventArgs e)
    {
        var textPart = Parts[PartsEnum.Text] as NMRichTextView;
        // The shape recalculates immediately only while an edit box is open, so it grows with the
        // text as the user types.
        ShapeModel.UpdateImmediately = textPart.EditBox != null;
    }

    /// <summary>
    /// Set the outline number color from the rich text
    /// </summary>
    private void RichTextViewOnTextUpdated(object was, EventArgs newValue)
    {
        bool isOutlineVisible = Parts.ContainsKey(PartsEnum.OutlineNumber);
        // Nothing to colour if the outline number part is absent or no text view has been created
        // yet.
        if (isOutlineVisible && _richTextView != null)
        {
            var outlineNumberTextBox = Parts[PartsEnum.OutlineNumber] as System.Windows.Controls.TextBlock;
            // The outline number text takes the rich text's colour, so it is
            // updated whenever the text changes.
            outlineNumberTextBox.Foreground = _richTextView.TextModel.Foreground;
        }
    }

    #endregion


    /// <summary>
    /// Called on every RenderMainContent; it creates a resizer for a newly selected node and tears
    /// it down after deselection. While user interaction is disabled, neither happens.
    /// </summary>
    private void CreateResizer()
    {
        if (!TopicVisual.ContainerVisual.EnableUserInteraction)
            return;
        if (_topicResizer == null && TopicVisual.TopicNode.IsSelected)
        {
            _topicResizer = new TopicResizer(this);
            _topicResizer.OnSetSize += TopicResizeronOnSetSize;
            _topicResizer.ResizeStarted += TopicResizeronResizeStarted;
            _topicResizer.ResizeCompleted += TopicResizeronResizeCompleted;

            PartsManager.IsSelected = true;
            PartsManager.SetResizer(_topicResizer);
        }
        else
        {
            if (!TopicVisual.TopicNode.IsSelected && _topicResizer != null)
            {
                // Unsubscribing and clearing UpdateImmediately and IsSelected return the node to
                // its unselected, non-resizing state.
                _topicResizer.Dispose();
                _topicResizer.OnSetSize -= TopicResizeronOnSetSize;
                _topicResizer.ResizeStarted -= TopicResizeronResizeStarted;
                _topicResizer.ResizeCompleted -= TopicResizeronResizeCompleted;
                _topicResizer = null;
                ShapeModel.UpdateImmediately = false;
                PartsManager.IsSelected = false;
            }
        }
    }



    private void TopicResizeronResizeCompleted(object sender, EventArgs e)
    {
        ITopicContainerVisual topicContainer = TopicVisual.ContainerVisual;
        //reset this to stop shape offset
        topicContainer.CorrectScrollCallBack = null;

        // Ends the undo group that ResizeStarted opened for this drag.
        _topicResizerUndo.Dispose();
        ShapeModel.UpdateImmediately = false;
    }


    private void TopicResizeronResizeStarted(object sender, EventArgs e)
    {
        // The undo group must exist before any size change, and the flag reset makes the next
        // OnSetSize pick a new anchor.
        _topicResizerUndo = UndoManager.BeginGroup(ViewModel.TopicNode);
        TopicVisual.ContainerVisual.CorrectScrollCallBack = TopicResizer_CorrectScrollBarDelegate;
        ShapeModel.UpdateImmediately = true;
        _topicResizeExpanded = false;
    }



    /// <summary>
    /// Returns how far the anchor point has moved since the last call and stores the new position.
    /// For example, an anchor moving from (100,50) to (100,60) yields (0,10).
    /// </summary>
    private Vector TopicResizer_CorrectScrollBarDelegate()
    {
        var oldP = LastDragPoint;
        {
            var p = ComputeAnchorPoint();
            var distance = p - oldP;
            distance = new Vector(distance.X, distance.Y);
            LastDragPoint = p;


            return distance;
        }

    }

    private void TopicResizeronOnSetSize(TopicResizer.Location direction, Size increment, Size sizeBeforeMe)
    {
        // The anchor is the edge or corner opposite the dragged handle, given as a fraction of
        // width and height. For example, North fixes bottom-center (0.5,1), and NorthEast fixes
        // the bottom-left corner (0,1).
        if (!_topicResizeExpanded)
        {
            switch (direction)
            {
                case TopicResizer.Location.North:
                    ResizeAnchor = new Point(0.5, 1);
                    break;

                case TopicResizer.Location.South:
                    ResizeAnchor = new Point(0.5, 0);
                    break;

                case TopicResizer.Location.East:
                    ResizeAnchor = new Point(0, 0.5);
                    break;

                case TopicResizer.Location.West:
                    ResizeAnchor = new Point(1, 0.5);
                    break;

                case TopicResizer.Location.NorthEast:
                    ResizeAnchor = new Point(0, 1);
                    break;

                case TopicResizer.Location.NorthWest:
                    ResizeAnchor = new Point(1, 1);
                    break;

                case TopicResizer.Location.SouthEast:
                    ResizeAnchor = new Point(0, 0);
                    break;

                case TopicResizer.Location.SouthWest:
                    ResizeAnchor = new Point(1, 0);
                    break;
                    
                default:
                    ResizeAnchor = new Point(0, 0);
                    break;

            }


         
            // Records the anchor's canvas position before the first size change, so the first
            // scroll correction measures from there.
            UpdateLastDragPoint();
            _topicResizeExpanded = true;
        }
        ((TopicNodeShape)ShapeModel).UpdateForSizeChange(increment, sizeBeforeMe);


    }

	 /// <summary>
    /// The position, in percent, of the node that take the top position
    /// </summary>
    private Point? _resizeAnchor = null;
    /// <summary>
    /// The position, in percent, of the node that take the top position
    /// </summary>
    internal Point? ResizeAnchor
    {
        get { return _resizeAnchor; }
        set { _resizeAnchor = value; }
    }

    /// <summary>
    /// Canvas position of the anchor as of the last scroll correction or anchor choice.
    /// </summary>
    private Point _lastDragPoint = new Point();

    internal Point LastDragPoint
    {
        get { return _lastDragPoint; }
        set { _lastDragPoint = value; }
    }


    internal void UpdateLastDragPoint()
    {
        // Without an anchor there is nothing to compute, so the stored point is kept.
        if (ResizeAnchor == null)
            return;
        LastDragPoint = ComputeAnchorPoint();
    }

    /// <returns>The coordinates of the ResizeAnchor</returns>
    internal Point ComputeAnchorPoint()
    {
        // Scales the main content size by the anchor fractions and adds the result to the node's
        // canvas position. For example, a 200x80 rect with anchor (0.5,1) gives an offset of
        // (100,80). ResizeAnchor must be set, or reading .Value throws InvalidOperationException.
        Point newAnchorPoint;
        {
            var rect = ShapeModel.MainContentRect;
            double width = rect.Width * ResizeAnchor.Value.X;
            double height = ShapeModel.MainContentRect.Height * ResizeAnchor.Value.Y;

            newAnchorPoint =
                new Point(XCanvas.GetXFromCenter(TopicVisual) + width,
                          XCanvas.GetYFromCenter(TopicVisual) + height);

        }

        return newAnchorPoint;
    }



	#endregion
	
	
    protected override void OnLayoutInvalid()
    {
        base.OnLayoutInvalid();
        // The resizers are invalidated after the base has invalidated the layout, so they follow
        // the node's new bounds.
        PartsManager.InvalidateResizers();
    }

    /// <summary>
    /// Returns the size of the main content so that the resizer lines up with the node.
    /// </summary>
    /// <param name="constraint"></param>
    /// <returns></returns>
    protected override Size MeasureOverride(Size constraint)
    {
        // Without a shape model the base size is used; otherwise the base still measures the
        // children, but its result is replaced by the main content size.
        if (ShapeModel == null)
            return base.MeasureOverride(constraint);
        base.MeasureOverride(constraint);
        Rect size = ShapeModel.MainContentRect;
        return size.Size;

    }

    /// <summary>
    /// Returns the size of the main content so that the resizer lines up with the node.
    /// </summary>
    /// <param name="arrangeSize"></param>
    /// <returns></returns>
    protected override Size ArrangeOverride(Size arrangeSize)
    {
        if (ShapeModel == null)
            return base.ArrangeOverride(arrangeSize);
        // As in MeasureOverride, the children are arranged by the base, but the reported size is
        // that of the main content.
        base.ArrangeOverride(arrangeSize);
        Rect size = ShapeModel.MainContentRect;
        return size.Size;
    }

    protected override void RenderMainContent(DrawingContext dc)
    {
        if (ShapeModel == null)
            return;


        // Geometry is recalculated lazily, just before it is needed for drawing.
        if (!ShapeModel.IsGeometryValid)
            ShapeModel.CalculateGeometry();


        base.RenderMainContent(dc);
        // Runs after drawing, so a selection change takes effect on the next render.
        CreateResizer();

    }

    protected override void RenderAttachedContent(DrawingContext dc)
    {
        base.RenderAttachedContent(dc);
    }

    /// <summary>
    /// Draws a filled circle with a thin red outline at the given centre and returns its geometry.
    /// </summary>
    private static EllipseGeometry RenderCircle(DrawingContext dc, Point center, Brush brush, double radius = 3)
    {
        var retVal = new EllipseGeometry()
        {
            Center = center,
            RadiusX = radius,
            RadiusY = radius
        };

        dc.DrawGeometry(brush, new Pen(System.Windows.Media.Brushes.Red, 0.1), retVal);


        return retVal;
    }

    /// <summary>
    /// Draws a dashed line from the parent's shape to this node, only for shape nodes when this
    /// node or its parent is selected.
    /// </summary>
    protected virtual void RenderAttachedShapeConnectionToParent(DrawingContext dc)
    {
        if (!ViewModel.TopicNode.IsShape)
            return;

        if (!ViewModel.TopicNode.IsSelected && !ViewModel.TopicNode.IsParentSelected)
            return;

        if (ViewModel.ParentViewModel == null)
            return;

        // Subtracting this node's place in the parent (its location less its anchor) moves the
        // parent's coordinates into this node's local frame. For example, place (300,200) with parent
        // centre (100,100) gives (-200,-100).
        var diff = -ViewModel.LayoutNode.RelativeLocation.ToVector();

        var otherShape = ViewModel.ParentViewModel.LayoutNode.Center  + diff;
        var thisShape = ViewModel.LayoutNode.Center;

        var poly = ViewModel.ParentViewModel.LayoutNode.ShapeOutline.GetTranslatedPolygon(diff, false);
        var connectorGeometry = CalloutConnector.CalculateRoute(ViewModel.LayoutNode.ShapeOutline, poly, otherShape, thisShape);



        // The shared sketch pen is cloned so that setting the dash does not change it; freezing
        // the copy lets WPF draw it without change tracking.
        Pen p = TopicNodeViewModel.SketchPen.Clone();
        p.DashStyle = DashStylesHelper.ToMediaDashStyle(MineTro.Data.DashStyle.Dash);
        p.Freeze();
        dc.DrawLine(p, connectorGeometry.Line.StartPoint, connectorGeometry.Line.EndPoint);

    }


    #region IIndexable Members


    public override bool IsHighlighted
    {
        get
        {
            // The node counts as highlighted whenever one of its parts holds a selection.
            return PartsManager.HasSelection();
        }
    }

    #endregion

    #region IModelVisual Members

    public override void HighlightSearchResult(SearchResultDescriptor descriptor)
    {
        var isTextVisible = Parts.ContainsKey(PartsEnum.Text);
        // Without a text part there is nothing to highlight.
        if (!isTextVisible)
            return;

        PartsManager.ScheduleSelectionUpdate(PartsEnum.Text);

        // Queued on the dispatcher, so the result is shown after this call returns and after the
        // selection update has been scheduled.
        Action action = () => ((NMRichTextView)Parts[PartsEnum.Text]).ShowSearchResult(descriptor);
        Dispatcher.BeginInvoke(action, new object[] { });
    }

    #endregion

    /// <summary>
    /// Returns spelling items only while the selected text part is being edited, and image menu
    /// items when an image is selected; otherwise the list is empty.
    /// </summary>
    public override System.Collections.Generic.IEnumerable<object> GetSearchTargets()
    {
        var subElements = new List<object>();

        var textElement = PartsManager.SelectedElement as NMRichTextView;
        if (textElement != null)
        {
            if (textElement.EditBox != null)
            {
                var t = CreateSpellingMenuItems(textElement.EditBox);
                if (t != null)
                    subElements.AddRange(t);
            }
        }

        if (PartsManager.SelectedElement is ImageCanvas)
        {
            var t = (PartsManager.SelectedElement as ImageCanvas).CreateContextMenuItems();
            subElements.AddRange(t);
        }
        return subElements;
    }

    #region IDisposable Members

    public override void Dispose()
    {
        // The text view's handlers are detached so it no longer calls back into this disposed
        // visual.
        if (_richTextView != null)
        {
            _richTextView.OnTextEditModeChanged -= RichTextViewOnTextEditModeChanged;
            _richTextView.OnTextUpdated -= RichTextViewOnTextUpdated;
            _richTextView = null;
        }

        if (PartsManager != null)
        {
            PartsManager.Dispose();
        }
        PartsManager = null;
        base.Dispose();
    }

    #endregion
}
