using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MineTro;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Gui.ViewModel;
using MineTro.Gui.ViewModel.NodeParts;
using MineTro.Gui.ViewModel.Shapes;
using MineTro.Utils;

/// <summary>
/// The model of a topic's shape: the parts it holds (text, images, icons, plug-in panels...), their
/// layout, and the outline, hit-test polygons and connection points that the subclass calculates
/// from them. Every change to the topic or to a part's size invalidates the geometry and raises
/// OnModelChanged, VisualChanged and RenderInvalid, once per batch while changes are suspended.
/// </summary>
internal abstract class ShapeBase : ITopicShapeModel, IDisposable
{
    private static readonly Size IconSize = new Size(21, 18);

    internal readonly Dictionary<PartsEnum, INodePart> _modelparts = new Dictionary<PartsEnum, INodePart>();

    private int _suspendCount;
    private bool _changedDuringSuspend;
    private bool _isGeometryValid;
    private System.Windows.Media.Geometry _geometry;
    private IEnumerable<Polygon> _polygons;
    private IEnumerable<Polygon> _hitTestPolygons;
    private Rect _visualRect;
    private Rect _hitTestRect;
    private Rect _mainContentRect;

    protected ShapeBase(TopicNode node, FlowDirection flow, bool atBottomLine)
    {
        Model = node;
        FlowDirection = flow;
        AtBottomLine = atBottomLine;
        UpdateImmediately = true;
        AutomaticTextBrush = Brushes.Black;
        ChangingReason = ModelChangingReason.Other;
        RefreshParts();
        Model.Topic.PropertyChanged += OnTopicPropertyChanged;
        Model.View.IsExpandedChanged += OnIsExpandedChanged;
        Model.View.SelectedPluginIndicatorChanged += OnSelectedPluginIndicatorChanged;
    }

    public event EventHandler OnModelChanged;

    public event EventHandler VisualChanged;

    public event EventHandler RenderInvalid;

    public event EventHandler<GenericEventArgs<PartsEnum>> PartRenderInvalid;

    #region Properties

    public TopicNode Model { get; private set; }

    public TopicNode Node
    {
        get { return Model; }
    }

    public TopicNode TopicNode
    {
        get { return Model; }
    }

    public FlowDirection FlowDirection { get; private set; }

    /// <summary>
    /// True when the topic's text stands on the bottom line of its shape (as for a line or text-only shape).
    /// </summary>
    public bool AtBottomLine { get; private set; }

    public Dictionary<PartsEnum, INodePart> Parts
    {
        get { return _modelparts; }
    }

    public int ZIndex
    {
        get { return Model.View.ZIndex; }
    }

    public bool UpdateImmediately { get; set; }

    public Brush AutomaticTextBrush { get; set; }

    public ModelChangingReason ChangingReason { get; private set; }

    public bool IsDisposed { get; private set; }

    public bool IsGeometryValid
    {
        get { return _isGeometryValid; }
        protected set { _isGeometryValid = value; }
    }

    public System.Windows.Media.Geometry Geometry
    {
        get { EnsureGeometry(); return _geometry; }
        protected set { _geometry = value; }
    }

    public IEnumerable<Polygon> Polygons
    {
        get { EnsureGeometry(); return _polygons; }
        protected set { _polygons = value; }
    }

    public IEnumerable<Polygon> HitTestPolygons
    {
        get { EnsureGeometry(); return _hitTestPolygons; }
        protected set { _hitTestPolygons = value; }
    }

    public Rect VisualRect
    {
        get { EnsureGeometry(); return _visualRect; }
        protected set { _visualRect = value; }
    }

    public Rect HitTestRect
    {
        get { EnsureGeometry(); return _hitTestRect; }
        protected set { _hitTestRect = value; }
    }

    public Rect MainContentRect
    {
        get { EnsureGeometry(); return _mainContentRect; }
        protected set { _mainContentRect = value; }
    }

    public Point Center
    {
        get
        {
            Rect rect = HitTestRect;
            return rect.IsEmpty ? new Point() : new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }
    }

    /// <summary>
    /// The vector from the shape's origin to the point that stands at the topic's location.
    /// </summary>
    public Vector AnchorPointVector
    {
        get { return Center.ToVector(); }
    }

    public virtual Vector? PerferConnectorConnectInVector
    {
        get { return null; }
    }

    #endregion

    #region Geometry

    internal abstract void CalculateGeometry();

    private void EnsureGeometry()
    {
        if (!_isGeometryValid)
        {
            CalculateGeometry();
        }
    }

    public Point GetConnectionPoint(ConnectionPoints connectionPointID)
    {
        Rect rect = HitTestRect;
        Point center = Center;
        switch (connectionPointID)
        {
            case ConnectionPoints.North:
                return new Point(center.X, rect.Top);
            case ConnectionPoints.East:
                return new Point(rect.Right, center.Y);
            case ConnectionPoints.South:
                return new Point(center.X, rect.Bottom);
            case ConnectionPoints.West:
                return new Point(rect.Left, center.Y);
            default:
                return center;
        }
    }

    public Point GetConnectionPointForChildrenOrigin(ConnectionPoints connectionPointID)
    {
        Point point = GetConnectionPoint(connectionPointID);
        if (Parts.ContainsKey(PartsEnum.Expander) && connectionPointID == GetConnectionIDFromLayoutOrientation(Model.View.AxisLayoutSettings.Orientation))
        {
            INodePart expander = Parts[PartsEnum.Expander];
            Rect expanderRect = new Rect(expander.Location, expander.Size);
            switch (connectionPointID)
            {
                case ConnectionPoints.North:
                    point.Y = expanderRect.Top;
                    break;
                case ConnectionPoints.East:
                    point.X = expanderRect.Right;
                    break;
                case ConnectionPoints.South:
                    point.Y = expanderRect.Bottom;
                    break;
                case ConnectionPoints.West:
                    point.X = expanderRect.Left;
                    break;
            }
        }
        return point;
    }

    protected internal static ConnectionPoints GetConnectionIDFromLayoutOrientation(AxisLayoutSettings.LayoutOrientation orientation)
    {
        switch (orientation)
        {
            case AxisLayoutSettings.LayoutOrientation.Left:
                return ConnectionPoints.West;
            case AxisLayoutSettings.LayoutOrientation.Up:
                return ConnectionPoints.North;
            case AxisLayoutSettings.LayoutOrientation.Down:
                return ConnectionPoints.South;
            default:
                return ConnectionPoints.East;
        }
    }

    /// <summary>
    /// The size of the main content that an image stands beside: the text's height for a left or
    /// right image, its width for a top or bottom one.
    /// </summary>
    protected double GetTextSizeForImage(PartsEnum image)
    {
        INodePart text = Parts[PartsEnum.Text];
        return image == PartsEnum.LeftImage || image == PartsEnum.RightImage ? text.Size.Height : text.Size.Width;
    }

    public System.Windows.Media.Geometry GetMaskGeometry()
    {
        return Geometry;
    }

    public System.Windows.Media.Geometry GetClosedGemetry()
    {
        return Geometry;
    }

    #endregion

    #region Change notification

    protected void SuspendChangeEvent()
    {
        _suspendCount++;
    }

    /// <summary>
    /// Ends a suspension and raises the change noted during it.
    /// </summary>
    protected void ResumeChangeEvent()
    {
        if (--_suspendCount == 0 && _changedDuringSuspend)
        {
            _changedDuringSuspend = false;
            RaiseModelChanged();
        }
    }

    /// <summary>
    /// Ends a suspension and drops the changes noted during it.
    /// </summary>
    protected void CancelChangeEvent()
    {
        if (--_suspendCount == 0)
        {
            _changedDuringSuspend = false;
        }
    }

    protected void NotifyChangedDuringSuspend()
    {
        _changedDuringSuspend = true;
    }

    private void Invalidate()
    {
        _isGeometryValid = false;
        if (_suspendCount > 0)
        {
            NotifyChangedDuringSuspend();
            return;
        }
        RaiseModelChanged();
    }

    private void RaiseModelChanged()
    {
        _isGeometryValid = false;
        OnModelChanged.RaiseEvent(this, EventArgs.Empty);
        VisualChanged.RaiseEvent(this, EventArgs.Empty);
        RenderInvalid.RaiseEvent(this, EventArgs.Empty);
    }

    public void InvalidateRender()
    {
        RenderInvalid.RaiseEvent(this, EventArgs.Empty);
    }

    #endregion

    #region Parts

    /// <summary>
    /// Measures the part again (its text or image may have changed) and updates which parts are shown.
    /// </summary>
    public void RefreshPart(PartsEnum partsEnum)
    {
        INodePart part;
        if (Parts.TryGetValue(partsEnum, out part))
        {
            if (part is NMRichTextModel)
            {
                ((NMRichTextModel)part).UpdateInner();
            }
            if (part is IImageNodePart)
            {
                ((IImageNodePart)part).SizeToContent();
            }
        }
        RefreshParts();
        Invalidate();
        PartRenderInvalid.RaiseEvent(this, new GenericEventArgs<PartsEnum>(partsEnum));
    }

    /// <summary>
    /// Adds the parts that the topic now shows and removes those it no longer shows.
    /// </summary>
    private void RefreshParts()
    {
        Topic topic = Model.Topic;
        SetPart(PartsEnum.Text, true, () => new NMRichTextModel(this, Model, FlowDirection));
        SetPart(PartsEnum.CheckBox, topic.ShowCheckbox, () => new NodeBounds(IconSize));
        SetPart(PartsEnum.PriorityIcon, topic.TaskData.Priority > 0, () => new NodeBounds(IconSize));
        SetPart(PartsEnum.PercentageCompleteIcon, topic.TaskData.PercentComplete >= 0, () => new NodeBounds(IconSize));
        SetPart(PartsEnum.Adornments, topic.Adornments.Count > 0, () => new NodeBounds(new Size(16, 16)));
        if (Parts.ContainsKey(PartsEnum.Adornments))
        {
            ((NodeBounds)Parts[PartsEnum.Adornments]).Size = new Size(16 * topic.Adornments.Count, 16);
        }
        SetImagePart(PartsEnum.LeftImage, NMImageLocation.Left);
        SetImagePart(PartsEnum.RightImage, NMImageLocation.Right);
        SetImagePart(PartsEnum.TopImage, NMImageLocation.Top);
        SetImagePart(PartsEnum.BottomImage, NMImageLocation.Bottom);
        SetPart(PartsEnum.Expander, Model.HasChildren, () => new NodeBounds(new Size(12, 12)));
    }

    private void SetImagePart(PartsEnum part, NMImageLocation location)
    {
        NMImage image = Model.Topic.GetTopicImage(location);
        SetPart(part, image != null && image.HasImage, () => new ImageNodePart(image, Model.View.TopicShapeLayout.GetViewImage(location), location));
    }

    private void SetPart(PartsEnum part, bool shown, Func<INodePart> create)
    {
        if (shown == Parts.ContainsKey(part))
        {
            return;
        }
        if (shown)
        {
            AddPart(part, create());
        }
        else
        {
            RemovePart(part);
        }
    }

    private void AddPart(PartsEnum part, INodePart model)
    {
        Parts[part] = model;
        model.SizeChanged += OnPartSizeChanged;
        Invalidate();
    }

    private void RemovePart(PartsEnum part)
    {
        Parts[part].SizeChanged -= OnPartSizeChanged;
        Parts.Remove(part);
        Invalidate();
    }

    private void OnPartSizeChanged(object sender, EventArgs e)
    {
        PartsEnum part = Parts.First(p => p.Value == sender).Key;
        PartRenderInvalid.RaiseEvent(this, new GenericEventArgs<PartsEnum>(part));
        Invalidate();
    }

    private StackNodePart GetPluginPanels(PluginPanelLocation location)
    {
        PartsEnum part = location == PluginPanelLocation.Top ? PartsEnum.TopPlugInPanels : PartsEnum.BottomPlugPanels;
        if (!Parts.ContainsKey(part))
        {
            AddPart(part, new StackNodePart(Orientation.Vertical));
        }
        return (StackNodePart)Parts[part];
    }

    public void AddPluginPanel(PluginPanelLocation location, UIElement panel)
    {
        GetPluginPanels(location).Parts.Add(new ContentBorder(panel));
        PartRenderInvalid.RaiseEvent(this, new GenericEventArgs<PartsEnum>(location == PluginPanelLocation.Top ? PartsEnum.TopPlugInPanels : PartsEnum.BottomPlugPanels));
    }

    public void RemovePluginPanel(PluginPanelLocation pluginPanelLocation, UIElement uIElement)
    {
        StackNodePart panels = GetPluginPanels(pluginPanelLocation);
        ContentBorder border = panels.Parts.OfType<ContentBorder>().FirstOrDefault(b => b.Content == uIElement);
        if (border != null)
        {
            panels.Parts.Remove(border);
        }
        if (panels.Parts.Count == 0)
        {
            RemovePart(pluginPanelLocation == PluginPanelLocation.Top ? PartsEnum.TopPlugInPanels : PartsEnum.BottomPlugPanels);
        }
    }

    public void AddActionItem(UIElement content)
    {
        if (!Parts.ContainsKey(PartsEnum.ActionItems))
        {
            AddPart(PartsEnum.ActionItems, new ActionItemPanelModel());
        }
        ((ActionItemPanelModel)Parts[PartsEnum.ActionItems]).Items.Add(content);
        PartRenderInvalid.RaiseEvent(this, new GenericEventArgs<PartsEnum>(PartsEnum.ActionItems));
    }

    public void RemoveActionItem(UIElement uIElement)
    {
        if (!Parts.ContainsKey(PartsEnum.ActionItems))
        {
            return;
        }
        var items = ((ActionItemPanelModel)Parts[PartsEnum.ActionItems]).Items;
        items.Remove(uIElement);
        if (items.Count == 0)
        {
            RemovePart(PartsEnum.ActionItems);
        }
        else
        {
            PartRenderInvalid.RaiseEvent(this, new GenericEventArgs<PartsEnum>(PartsEnum.ActionItems));
        }
    }

    public void AddPluginIndicator(IPluginIndicator indicator)
    {
        if (!Parts.ContainsKey(PartsEnum.PluginIndicators))
        {
            AddPart(PartsEnum.PluginIndicators, new PluginIndicatorSource());
        }
        ((PluginIndicatorSource)Parts[PartsEnum.PluginIndicators]).PluginIndicators.Add(indicator);
        SelectIndicator(Model.View.SelectedPluginIndicator);
    }

    public void RemovePluginIndicator(IPluginIndicator indicator)
    {
        if (!Parts.ContainsKey(PartsEnum.PluginIndicators))
        {
            return;
        }
        var indicators = ((PluginIndicatorSource)Parts[PartsEnum.PluginIndicators]).PluginIndicators;
        indicators.Remove(indicator);
        if (indicators.Count == 0)
        {
            RemovePart(PartsEnum.PluginIndicators);
        }
        SelectIndicator(Model.View.SelectedPluginIndicator);
    }

    /// <summary>
    /// Shows the panel of the indicator with the given id below the content, or no panel.
    /// </summary>
    public void SelectIndicator(string id)
    {
        IPluginIndicator selected = Parts.ContainsKey(PartsEnum.PluginIndicators)
            ? ((PluginIndicatorSource)Parts[PartsEnum.PluginIndicators]).PluginIndicators.FirstOrDefault(i => i.Id == id && i.Panel != null)
            : null;
        if (selected == null)
        {
            if (Parts.ContainsKey(PartsEnum.PluginIndicatorPanel))
            {
                RemovePart(PartsEnum.PluginIndicatorPanel);
            }
            return;
        }
        if (Parts.ContainsKey(PartsEnum.PluginIndicatorPanel))
        {
            ((ContentBorder)Parts[PartsEnum.PluginIndicatorPanel]).Content = selected.Panel;
        }
        else
        {
            AddPart(PartsEnum.PluginIndicatorPanel, new ContentBorder(selected.Panel));
        }
        PartRenderInvalid.RaiseEvent(this, new GenericEventArgs<PartsEnum>(PartsEnum.PluginIndicatorPanel));
    }

    /// <summary>
    /// Takes over the parts that plug-ins attached to the previous shape of the topic.
    /// </summary>
    public void MoveAttachedPartsFrom(ITopicShapeModel prevModel)
    {
        var previous = prevModel as ShapeBase;
        if (previous == null)
        {
            return;
        }
        foreach (PartsEnum part in new[] { PartsEnum.TopPlugInPanels, PartsEnum.BottomPlugPanels, PartsEnum.ActionItems, PartsEnum.PluginIndicators, PartsEnum.PluginIndicatorPanel })
        {
            if (previous.Parts.ContainsKey(part))
            {
                INodePart model = previous.Parts[part];
                previous.RemovePart(part);
                if (Parts.ContainsKey(part))
                {
                    RemovePart(part);
                }
                AddPart(part, model);
            }
        }
    }

    #endregion

    private void OnTopicPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        RefreshParts();
    }

    private void OnIsExpandedChanged(object sender, EventArgs e)
    {
        ChangingReason = ModelChangingReason.ExpandedOrCollapsed;
        try
        {
            RefreshParts();
            Invalidate();
        }
        finally
        {
            ChangingReason = ModelChangingReason.Other;
        }
    }

    private void OnSelectedPluginIndicatorChanged(object sender, EventArgs e)
    {
        SelectIndicator(Model.View.SelectedPluginIndicator);
    }

    public virtual void Dispose()
    {
        IsDisposed = true;
        Model.Topic.PropertyChanged -= OnTopicPropertyChanged;
        Model.View.IsExpandedChanged -= OnIsExpandedChanged;
        Model.View.SelectedPluginIndicatorChanged -= OnSelectedPluginIndicatorChanged;
    }
}
