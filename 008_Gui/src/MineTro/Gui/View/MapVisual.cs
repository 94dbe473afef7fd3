using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using MineTro.Data;
using MineTro.Gui.LinkLines;
using MineTro.Gui.ViewModel;
using MineTro.Utils;
using MineTro.Wpf.Controls;

namespace MineTro.Gui.View
{
    /// <summary>
    /// The map's canvas: one TopicNodeVisual for each topic of the view model. A child is placed by
    /// its XCanvas offset from the map's centre, which the layout gives as the topic's content offset;
    /// the canvas is as large as the map's content, whose top left corner it puts at its origin.
    /// </summary>
    public partial class MapVisual : Canvas, ITopicContainerVisual, IDisposable
    {
        public delegate Vector CorrectScrollCallBackDelegate();

        public const int ZIndexShapeBackStart = -10000;
        public const int ZIndexShapeBackMid = -5000;
        public const int ZIndexShapeBackEnd = -1000;
        public const int ZIndexShapeFrontStart = 1000;
        public const int ZIndexShapeFrontMid = 5000;
        public const int ZIndexShapeFrontEnd = 10000;

        private const int ZIndexTopLayer = int.MaxValue;

        private double _zoomFactor;

        public MapVisual(Map map, bool executingLayoutInBackground, bool enableAutoUpdate)
        {
            Map = map;
            EnableUserInteraction = true;
            ZoomFactor = 1;
            VisualDictionary = new Dictionary<TopicNode, TopicNodeVisual>();
            LinkLineVisuals = new Dictionary<TopicNode, LinkLine>();
            ViewModel = new MapViewModel(map, FlowDirection.LeftToRight, enableAutoUpdate);
            ViewModel.LayoutModel.UseQueue = executingLayoutInBackground;
            ViewModel.LayoutChanged += OnLayoutChanged;
            ViewModel.TopicRemoved += OnTopicRemoved;
            ViewModel.LinkLineChanged += OnLinkLineChanged;
            ViewModel.LinkLineRemoved += OnLinkLineRemoved;
            ViewModel.Initialize();
            AddVisuals(ViewModel.Root);
        }

        public Map Map { get; private set; }

        public MapViewModel ViewModel { get; private set; }

        public TopicNode RootTopic
        {
            get { return Map.RootTopic; }
        }

        public double ZoomFactor
        {
            get { return _zoomFactor; }
            set
            {
                if (_zoomFactor == value) {
                    return;
                }

                _zoomFactor = value;
                LayoutTransform = new ScaleTransform(value, value);
                if (ZoomFactorChanged != null) {
                    ZoomFactorChanged(this, EventArgs.Empty);
                }
            }
        }

        public bool EnableUserInteraction { get; set; }

        public CorrectScrollCallBackDelegate CorrectScrollCallBack { get; set; }

        public Dictionary<TopicNode, TopicNodeVisual> VisualDictionary { get; private set; }

        public Dictionary<TopicNode, LinkLine> LinkLineVisuals { get; private set; }

        private void AddVisuals(TopicNodeViewModel model)
        {
            if (model == null) {
                return;
            }

            if (!VisualDictionary.ContainsKey(model.TopicNode)) {
                var visual = new TopicNodeVisual(this, model);
                VisualDictionary.Add(model.TopicNode, visual);
                Children.Add(visual);
            }

            foreach (var child in model.ChildModels) {
                AddVisuals(child);
            }
        }

        private void OnLayoutChanged(object sender, LayoutChangedEventArg e)
        {
            AddVisuals(ViewModel.Root);
            foreach (var visual in VisualDictionary.Values) {
                visual.UpdateLocation();
            }

            InvalidateMeasure();
        }

        private void OnTopicRemoved(object sender, TopicRemoviedEventArg e)
        {
            foreach (var topic in e.RemovedTopics) {
                TopicNodeVisual visual;
                if (VisualDictionary.TryGetValue(topic, out visual)) {
                    VisualDictionary.Remove(topic);
                    Children.Remove(visual);
                    visual.Dispose();
                }
            }
        }

        /// <summary>
        /// Draws the changed link lines between the topics they join, in offsets from the map's centre.
        /// </summary>
        private void OnLinkLineChanged(object sender, GenericEventArgs<IEnumerable<TopicNode>> e)
        {
            foreach (var node in e.Value.ToArray()) {
                var start = Map.GetTopicNodeWithIdOrDefault(node.LinkLineData.StartTopicNodeID);
                var end = Map.GetTopicNodeWithIdOrDefault(node.LinkLineData.EndTopicNodeID);
                if (ViewModel.GetTopicNodeViewModel(start) == null || ViewModel.GetTopicNodeViewModel(end) == null) {
                    continue;
                }

                LinkLine line;
                if (!LinkLineVisuals.TryGetValue(node, out line)) {
                    line = new LinkLine();
                    line.AssignNodes(start, end, this);
                    line.InitializeLine(node);
                    XCanvas.SetXFromCenter(line, 0);
                    XCanvas.SetYFromCenter(line, 0);
                    LinkLineVisuals.Add(node, line);
                    Children.Add(line);
                }

                line.AssignNodes(start, end, this);
                line.UpdateGeometry();
            }
        }

        private void OnLinkLineRemoved(object sender, GenericEventArgs<IEnumerable<TopicNode>> e)
        {
            foreach (var node in e.Value) {
                LinkLine line;
                if (LinkLineVisuals.TryGetValue(node, out line)) {
                    LinkLineVisuals.Remove(node);
                    Children.Remove(line);
                    line.Dispose();
                }
            }
        }

        public TopicNodeVisual GetTopicNodeVisual(TopicNode topicNode)
        {
            return VisualDictionary[topicNode];
        }

        public TopicNodeVisual TryGetTopicNodeVisual(TopicNode topicNode)
        {
            TopicNodeVisual visual;
            return topicNode != null && VisualDictionary.TryGetValue(topicNode, out visual) ? visual : null;
        }

        /// <summary>
        /// The union of the shown topics, in offsets from the map's centre.
        /// </summary>
        private Rect GetMapBounds()
        {
            Rect bounds = Rect.Empty;
            foreach (var visual in VisualDictionary.Values) {
                var layout = visual.ViewModel.LayoutNode;
                if (layout != null && !visual.ViewModel.IsHidden) {
                    Rect rect = visual.ViewModel.VisualRect;
                    rect.Offset(layout.ContentOffset.X, layout.ContentOffset.Y);
                    bounds.Union(rect);
                }
            }

            return bounds.IsEmpty ? new Rect() : bounds;
        }

        /// <summary>
        /// Takes off the canvas every topic that is neither one of the given topics, nor below one, nor above one.
        /// </summary>
        public void RemoveTopicsWhichAreNotVisible(IEnumerable<TopicNode> visibleTopics)
        {
            var visible = new HashSet<TopicNode>(visibleTopics);
            var aboveVisible = new HashSet<TopicNode>(visible.SelectMany(topic => topic.ParentHierarchy));
            foreach (var pair in VisualDictionary.ToArray()) {
                if (!visible.Contains(pair.Key) && !aboveVisible.Contains(pair.Key) && !pair.Key.ParentHierarchy.Any(visible.Contains)) {
                    VisualDictionary.Remove(pair.Key);
                    Children.Remove(pair.Value);
                    pair.Value.Dispose();
                }
            }

            InvalidateMeasure();
        }

        /// <summary>
        /// The union of the given topics that stand on this canvas, measured from the canvas's centre.
        /// </summary>
        public Rect GetBoundsOfVisibleTopics(IEnumerable<TopicNode> topics)
        {
            Rect map = GetMapBounds();
            Rect bounds = Rect.Empty;
            foreach (TopicNode topic in topics) {
                var visual = TryGetTopicNodeVisual(topic);
                if (visual == null || visual.ViewModel.LayoutNode == null) {
                    continue;
                }

                Rect rect = visual.ViewModel.VisualRect;
                Point offset = visual.ViewModel.LayoutNode.ContentOffset;
                rect.Offset(offset.X - map.X - map.Width / 2, offset.Y - map.Y - map.Height / 2);
                bounds.Union(rect);
            }

            return bounds;
        }

        /// <summary>
        /// The place of the map's content on this canvas.
        /// </summary>
        public Rect GetContentBounds()
        {
            return new Rect(GetMapBounds().Size);
        }

        /// <summary>
        /// Shows or hides what is drawn over the topics (an export hides it all): the first flag sets
        /// the adorners of every topic, the second whether their controllers are enabled.
        /// </summary>
        public void SetTopicAdornersStatus(bool areAdornersVisible, bool areControllersEnabled)
        {
            foreach (var visual in VisualDictionary.Values) {
                visual.IsControllerAdornerEnalbed = areControllersEnabled;
                var layer = AdornerLayer.GetAdornerLayer(visual.ActualVisual);
                var adorners = layer == null ? null : layer.GetAdorners(visual.ActualVisual);
                if (adorners == null) {
                    continue;
                }

                foreach (var adorner in adorners) {
                    adorner.Visibility = areAdornersVisible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The vector from this canvas's origin to the map's centre.
        /// </summary>
        public Vector GetOffsetToCenter()
        {
            return new Point() - GetMapBounds().TopLeft;
        }

        /// <summary>
        /// The topic's outline, in offsets from the map's centre.
        /// </summary>
        public System.Windows.Media.Geometry GetGeometryOfTopicNode(TopicNode topicNode)
        {
            var model = ViewModel.GetTopicNodeViewModel(topicNode);
            System.Windows.Media.Geometry geometry = model.TopicShapeModel.Geometry.Clone();
            if (model.LayoutNode != null) {
                geometry.Transform = new TranslateTransform(model.LayoutNode.ContentOffset.X, model.LayoutNode.ContentOffset.Y);
            }

            return geometry;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);
            return GetMapBounds().Size;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Point origin = GetMapBounds().TopLeft;
            foreach (UIElement child in InternalChildren) {
                double x = XCanvas.GetXFromCenter(child);
                double y = XCanvas.GetYFromCenter(child);
                Point location = double.IsNaN(x)
                    ? new Point(double.IsNaN(GetLeft(child)) ? 0 : GetLeft(child), double.IsNaN(GetTop(child)) ? 0 : GetTop(child))
                    : new Point(x - origin.X, y - origin.Y);
                child.Arrange(new Rect(location, child.DesiredSize));
            }

            return arrangeSize;
        }

        public void AddConnectorVisual(UIElement visual)
        {
            Children.Add(visual);
        }

        public void SetZIndexForConnectorVisual(UIElement uIElement, int zIndex)
        {
            SetZIndex(uIElement, zIndex);
        }

        public void RemoveConectorVisual(UIElement uiElement)
        {
            Children.Remove(uiElement);
        }

        public void AddTopLayerChild(UIElement child)
        {
            SetZIndex(child, ZIndexTopLayer);
            Children.Add(child);
        }

        public void RemoveTopLayerChild(UIElement child)
        {
            Children.Remove(child);
        }
    }
}
