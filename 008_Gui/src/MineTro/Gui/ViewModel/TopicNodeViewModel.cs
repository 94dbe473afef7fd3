using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MineTro.Data;
using MineTro.Gui.ViewModel.Connectors;
using MineTro.Gui.ViewModel.NodeParts;
using MineTro.Gui.ViewModel.Shapes;
using MineTro.Utils;

namespace MineTro.Gui.ViewModel
{
    /// <summary>
    /// The view model of one topic: its shape model, its connector to the parent, the layout node
    /// the last layout run gave it, and the brushes and pens it is drawn with.
    /// </summary>
    public class TopicNodeViewModel : IDisposable
    {
        private static readonly Pen NoPen = new Pen(Brushes.Transparent, 0);

        /// <summary>
        /// The outline drawn around a selected topic.
        /// </summary>
        public static readonly Pen SelectedPen = CreateFrozenPen(Color.FromRgb(0x33, 0x99, 0xFF), 2);

        /// <summary>
        /// The outline drawn around a selected topic whose text is being edited.
        /// </summary>
        public static readonly Pen SelectedPenEditing = CreateFrozenPen(Color.FromRgb(0xFF, 0x99, 0x33), 2);

        /// <summary>
        /// The pen of the helper lines drawn while a topic is dragged or resized.
        /// </summary>
        public static readonly Pen SketchPen = CreateFrozenPen(Colors.Gray, 1);

        private readonly FlowDirection _flowDirection;
        private readonly bool _enableAutoUpdate;
        private readonly List<TopicNodeViewModel> _childModels = new List<TopicNodeViewModel>();
        private ShapeBase _shape;
        private IConnectorModel _connector;

        public TopicNodeViewModel(MapViewModel owner, TopicNode topicNode, TopicNodeViewModel parentViewModel, FlowDirection flowDirection, bool enableAutoUpdate)
        {
            Owner = owner;
            TopicNode = topicNode;
            ParentViewModel = parentViewModel;
            _flowDirection = flowDirection;
            _enableAutoUpdate = enableAutoUpdate;
            CreateShape();
            UpdateBrushes();
            if (enableAutoUpdate)
            {
                TopicNode.View.LayoutInvalidated += OnViewLayoutInvalidated;
                TopicNode.View.TopicNodeStyle.ColoringModeStyleChanged += OnColoringChanged;
            }
        }

        #region Events

        public event EventHandler LayoutInvalid;

        public event EventHandler VisualChanged;

        public event EventHandler DoubleClick;

        public event EventHandler ConnectorChanged;

        public event EventHandler ColorChanged;

        #endregion

        #region Properties

        public MapViewModel Owner { get; private set; }

        public TopicNode TopicNode { get; private set; }

        public TopicNodeViewModel ParentViewModel { get; private set; }

        public List<TopicNodeViewModel> ChildModels
        {
            get { return _childModels; }
        }

        public IEnumerable<TopicNodeViewModel> ChildNodeViewModels
        {
            get { return _childModels; }
        }

        public ITopicShapeModel TopicShapeModel
        {
            get { return _shape; }
        }

        public IConnectorModel Connector
        {
            get { return _connector; }
            set
            {
                if (_connector != value)
                {
                    _connector = value;
                    ConnectorChanged.RaiseEvent(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The layout node of the last layout run that was applied to the view.
        /// </summary>
        internal TopicLayoutNode LayoutNode { get; private set; }

        /// <summary>
        /// The layout node a layout run wrote last; ApplyLayoutNode makes it current.
        /// </summary>
        internal TopicLayoutNode TopicNodeWrapper { get; set; }

        /// <summary>
        /// The content polygons of the last layout, so that the next run can reuse them for an unchanged topic.
        /// </summary>
        public IEnumerable<Polygon> CachedContentPolygons { get; set; }

        public Rect HitTestRect
        {
            get { return _shape.HitTestRect; }
        }

        public Rect VisualRect
        {
            get { return _shape.VisualRect; }
        }

        public bool IsHidden
        {
            get { return TopicNode.IsHidden; }
        }

        public Brush Fill { get; private set; }

        public Brush FillImage { get; private set; }

        public Brush ThumbBrush { get; private set; }

        public Pen Stroke { get; private set; }

        public Pen OutlinePen { get; private set; }

        public Pen FillPen { get; private set; }

        /// <summary>
        /// The colour this topic stands on, without its own fill.
        /// </summary>
        public Color AverageBackgroundColorExcludingSelf { get; private set; }

        /// <summary>
        /// True when the topic takes its colour from its parent.
        /// </summary>
        public bool DidInheritColorFromParent
        {
            get { return ParentViewModel != null && TopicNode.View.TopicNodeStyle.ColoringModeStyle.ColoringMode == ColoringMode.Inherited; }
        }

        #endregion

        #region Methods

        public void ApplyLayoutNode()
        {
            if (TopicNodeWrapper != null)
            {
                LayoutNode = TopicNodeWrapper;
            }
        }

        public Color GetFillColor()
        {
            if (DidInheritColorFromParent)
            {
                return ParentViewModel.GetFillColor();
            }
            return TopicNode.View.TopicNodeStyle.FillStyle.SolidFillColor.Color.GetColor(TopicNode.Map);
        }

        public void UpdateInheritedColor()
        {
            UpdateBrushes();
            VisualChanged.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// A boundary child was added or removed: the topic is laid out again.
        /// </summary>
        public void InvalidateBoundary()
        {
            LayoutInvalid.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// The theme changed: every topic of the subtree takes its new styles.
        /// </summary>
        public void ApplyThemeAlsoInChildren()
        {
            UpdateBrushes();
            _shape.RefreshPart(PartsEnum.Text);
            foreach (TopicNodeViewModel child in _childModels)
            {
                child.ApplyThemeAlsoInChildren();
            }
        }

        /// <summary>
        /// A part of the topic changed (an image was dropped on it): it is drawn anew.
        /// </summary>
        public void NotifyPartChanged(PartsEnum part)
        {
            _shape.RefreshPart(part);
        }

        public void InvalidateTopicAlsoInChildren()
        {
            _shape.RefreshPart(PartsEnum.Text);
            foreach (TopicNodeViewModel child in _childModels)
            {
                child.InvalidateTopicAlsoInChildren();
            }
        }

        /// <summary>
        /// Takes the markers that plug-ins put beside the text (their indicators) off this topic and its subtree.
        /// </summary>
        public void CollapseMarkers()
        {
            INodePart part;
            if (_shape.Parts.TryGetValue(PartsEnum.PluginIndicators, out part))
            {
                foreach (var indicator in ((PluginIndicatorSource)part).PluginIndicators.ToArray())
                {
                    _shape.RemovePluginIndicator(indicator);
                }
            }
            foreach (TopicNodeViewModel child in _childModels)
            {
                child.CollapseMarkers();
            }
        }

        /// <summary>
        /// Places the parts of this topic and its subtree again, so that they close up where markers were taken off.
        /// </summary>
        public void PositionsAndAttractMarkers()
        {
            _shape.RefreshPart(PartsEnum.PluginIndicators);
            foreach (TopicNodeViewModel child in _childModels)
            {
                child.PositionsAndAttractMarkers();
            }
        }

        public void UpdateVisualAlsoInChildren()
        {
            UpdateBrushes();
            _shape.InvalidateRender();
            VisualChanged.RaiseEvent(this, EventArgs.Empty);
            foreach (TopicNodeViewModel child in _childModels)
            {
                child.UpdateVisualAlsoInChildren();
            }
        }

        private void CreateShape()
        {
            ShapeBase previous = _shape;
            if (TopicNode.IsBoundary)
            {
                _shape = new BoundaryShapeModel(TopicNode, _flowDirection);
            }
            else if (TopicNode.View.TopicNodeStyle.ShapeStyle.ShapeType == ShapeType.Flexiline)
            {
                _shape = new FlexibleLineShape(TopicNode, _flowDirection);
            }
            else
            {
                _shape = new StandardTopicShape(TopicNode, _flowDirection, ParentViewModel != null);
            }
            _shape.OnModelChanged += OnShapeModelChanged;
            if (previous != null)
            {
                _shape.MoveAttachedPartsFrom(previous);
                previous.OnModelChanged -= OnShapeModelChanged;
                previous.Dispose();
            }
        }

        private void UpdateBrushes()
        {
            TopicNodeStyle style = TopicNode.View.TopicNodeStyle;
            FillStyle fill = style.FillStyle;
            Map map = TopicNode.Map;
            Fill = CreateFillBrush(fill, map);
            FillImage = fill.HasTextureImage && fill.TextureImage.BitmapImage != null
                ? new ImageBrush(fill.TextureImage.BitmapImage) { Opacity = fill.TextureImage.Opacity, TileMode = TileMode.Tile, Stretch = Stretch.None }
                : null;
            LineStyle line = style.LineStyle;
            Stroke = line.DrawsStroke
                ? new Pen(new SolidColorBrush(line.StrokeColor.GetColor(map)), line.StrokeWidth) { DashStyle = line.StrokeDashStyle.ToMediaDashStyle() }
                : NoPen;
            OutlinePen = line.DrawsStroke ? Stroke : null;
            FillPen = new Pen(Fill ?? Brushes.Transparent, Math.Max(1, line.StrokeWidth));
            ThumbBrush = Stroke.Brush;

            if (Owner != null)
            {
                Color including, excluding;
                Owner.CalculateAverageBackgroundColor(this, out including, out excluding);
                AverageBackgroundColorExcludingSelf = excluding;
                _shape.AutomaticTextBrush = including.R * 0.299 + including.G * 0.587 + including.B * 0.114 < 128 && including.A > 0
                    ? Brushes.White
                    : Brushes.Black;
            }
            ColorChanged.RaiseEvent(this, EventArgs.Empty);
        }

        private Brush CreateFillBrush(FillStyle fill, Map map)
        {
            if (!fill.DrawsFill)
            {
                return null;
            }
            switch (fill.FillMode)
            {
                case FillMode.SolidColor:
                    return new SolidColorBrush(GetFillColor());
                case FillMode.SimpleGradient:
                    return CreateGradientBrush(fill.SimpleGradientFill.ToAdvancedGradientFill(), map);
                case FillMode.AdvancedGradient:
                    return CreateGradientBrush(fill.AdvancedGradientFill, map);
                default:
                    return null;
            }
        }

        private static Pen CreateFrozenPen(Color color, double thickness)
        {
            var pen = new Pen(new SolidColorBrush(color), thickness);
            pen.Freeze();
            return pen;
        }

        private static Brush CreateGradientBrush(AdvancedGradientFill gradient, Map map)
        {
            var stops = new GradientStopCollection(gradient.ColorStops.Select(s => new GradientStop(s.Color.GetColor(map), s.Location)));
            if (gradient.Mode == GradientMode.Radial)
            {
                return new RadialGradientBrush(stops);
            }
            return new LinearGradientBrush(stops, gradient.Angle);
        }

        private void OnShapeModelChanged(object sender, EventArgs e)
        {
            LayoutInvalid.RaiseEvent(this, EventArgs.Empty);
        }

        private void OnViewLayoutInvalidated(object sender, EventArgs e)
        {
            bool wasBoundary = _shape is BoundaryShapeModel;
            if (wasBoundary != TopicNode.IsBoundary)
            {
                CreateShape();
            }
            UpdateBrushes();
            _shape.RefreshPart(PartsEnum.Text);
            VisualChanged.RaiseEvent(this, EventArgs.Empty);
        }

        private void OnColoringChanged(object sender, EventArgs e)
        {
            UpdateInheritedColor();
        }

        public void Dispose()
        {
            if (_enableAutoUpdate)
            {
                TopicNode.View.LayoutInvalidated -= OnViewLayoutInvalidated;
                TopicNode.View.TopicNodeStyle.ColoringModeStyleChanged -= OnColoringChanged;
            }
            _shape.OnModelChanged -= OnShapeModelChanged;
            _shape.Dispose();
        }

        #endregion
    }
}
