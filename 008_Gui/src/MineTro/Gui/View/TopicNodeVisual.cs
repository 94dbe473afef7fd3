using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using MineTro.Gui.ViewModel;
using MineTro.Search;
using MineTro.Utils;
using MineTro.Wpf.Controls;

namespace MineTro.Gui.View
{
    /// <summary>
    /// A topic on the map: holds the part that draws the topic and places it where the layout put it.
    /// Plug-ins put their panels, action items and indicators on the topic's shape through it.
    /// </summary>
    public class TopicNodeVisual : Canvas, ITopicNodeVisual
    {
        /// <summary>
        /// Raised once, when the visual is first shown in a window, for the window to hand it on to the plug-ins.
        /// </summary>
        public static readonly RoutedEvent InitializeTopicNodeVisualEvent = EventManager.RegisterRoutedEvent(
            "InitializeTopicNodeVisual", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TopicNodeVisual));

        private readonly List<TopicNodeVisualPart> _pluginPanels = new List<TopicNodeVisualPart>();

        private readonly List<TopicNodeVisualPart> _actionItems = new List<TopicNodeVisualPart>();

        private readonly List<TopicNodeVisualPart> _pluginIndicators = new List<TopicNodeVisualPart>();

        private bool _isControllerAdornerEnabled = true;

        private Vector _offsetBeforeMove;

        private UndoManagerGroup _moveGroup;

        internal TopicNodeVisual(ITopicContainerVisual containerVisual, TopicNodeViewModel viewModel)
        {
            ContainerVisual = containerVisual;
            ViewModel = viewModel;
            Focusable = true;
            if (viewModel.TopicShapeModel is FlexibleLineShape) {
                ActualVisual = new FlexibleLineNodeDecorator(this);
            } else {
                ActualVisual = new OffscreenNodeVisual(this);
            }
            Children.Add(ActualVisual);
            UpdateLocation();
            TopicNode.View.IsEditingChanged += OnIsEditingChanged;
            Loaded += OnFirstLoaded;
        }

        public event EventHandler IsInEditingModeChanged;

        public event EventHandler Disposing;

        public TopicNode TopicNode
        {
            get { return ViewModel.TopicNode; }
        }

        ITopicNode ITopicNodeVisual.TopicNode
        {
            get { return TopicNode; }
        }

        public TopicNodeViewModel ViewModel { get; private set; }

        public ITopicContainerVisual ContainerVisual { get; private set; }

        internal TopicNodePart ActualVisual { get; private set; }

        internal TopicNodePart OffscreenVisual
        {
            get { return ActualVisual; }
        }

        public bool IsControllerAdornerEnalbed
        {
            get { return _isControllerAdornerEnabled; }
            set { _isControllerAdornerEnabled = value; }
        }

        /// <summary>
        /// The outline polygons of the topic, in offsets from the map's centre.
        /// </summary>
        public IEnumerable<Polygon> GetMain()
        {
            var layout = ViewModel.LayoutNode;
            Vector offset = layout == null ? new Vector() : layout.ContentOffset.ToVector();
            return ViewModel.TopicShapeModel.HitTestPolygons.Select(p => p.GetTranslatedPolygon(offset));
        }

        /// <summary>
        /// Moves the visual to the topic's place in the last layout: its offset from the map's centre.
        /// </summary>
        public void UpdateLocation()
        {
            var layout = ViewModel.LayoutNode;
            if (layout != null) {
                XCanvas.SetXFromCenter(this, layout.ContentOffset.X);
                XCanvas.SetYFromCenter(this, layout.ContentOffset.Y);
            }

            Visibility = layout == null || ViewModel.IsHidden ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Starts moving the topic by hand, as one undo step.
        /// </summary>
        internal void ddg()
        {
            _moveGroup = UndoManager.BeginGroup(TopicNode);
            _offsetBeforeMove = TopicNode.View.LayoutState.Offset;
        }

        /// <summary>
        /// Moves the topic by the given distance.
        /// </summary>
        internal void ddh(Vector change)
        {
            TopicNode.View.LayoutState.Offset += change;
        }

        /// <summary>
        /// Ends the move and keeps it.
        /// </summary>
        internal void ddj()
        {
            TopicNode.View.LayoutState.HasBeenMoved = true;
            EndMove();
        }

        /// <summary>
        /// Ends the move and puts the topic back.
        /// </summary>
        internal void ddk()
        {
            TopicNode.View.LayoutState.Offset = _offsetBeforeMove;
            EndMove();
        }

        private void EndMove()
        {
            if (_moveGroup != null) {
                _moveGroup.Dispose();
                _moveGroup = null;
            }
        }

        /// <summary>
        /// Shows a text editor above the topic.
        /// </summary>
        public void AddTextEditor(UIElement editor)
        {
            Children.Add(editor);
            SetZIndex(editor, int.MaxValue);
        }

        public void RemoveTextEditor(UIElement editor)
        {
            Children.Remove(editor);
        }

        public void SetTextEditorLocation(UIElement editor, Point location)
        {
            SetLeft(editor, location.X);
            SetTop(editor, location.Y);
        }

        public void FocusNode()
        {
            Focus();
        }

        public void HighlightSearchResult(SearchResultDescriptor descriptor)
        {
            ActualVisual.HighlightSearchResult(descriptor);
        }

        private void OnIsEditingChanged(object sender, EventArgs e)
        {
            if (IsInEditingModeChanged != null) {
                IsInEditingModeChanged(this, EventArgs.Empty);
            }
        }

        private void OnFirstLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnFirstLoaded;
            RaiseEvent(new RoutedEventArgs(InitializeTopicNodeVisualEvent));
        }

        public IPluginPanel AddPluginPanel(IPlugin owner, UIElement panel, PluginPanelLocation location)
        {
            ViewModel.TopicShapeModel.AddPluginPanel(location, panel);
            return new TopicNodeVisualPart(this, owner, panel, _pluginPanels, p => ViewModel.TopicShapeModel.RemovePluginPanel(location, panel));
        }

        public IEnumerable<IPluginPanel> GetPluginPanels(IPlugin owner)
        {
            return _pluginPanels.Where(p => p.Owner == owner).ToArray();
        }

        public IActionItem AddActionItem(IPlugin owner, UIElement content)
        {
            ViewModel.TopicShapeModel.AddActionItem(content);
            return new TopicNodeVisualPart(this, owner, content, _actionItems, p => ViewModel.TopicShapeModel.RemoveActionItem(content));
        }

        public IEnumerable<IActionItem> GetActionItems(IPlugin owner)
        {
            return _actionItems.Where(p => p.Owner == owner).ToArray();
        }

        public IPluginIndicator AddPluginIndicator(IPlugin owner, string id, UIElement indicator, Func<UIElement> createContentCallback)
        {
            var part = new TopicNodeVisualPart(this, owner, indicator, _pluginIndicators, p => ViewModel.TopicShapeModel.RemovePluginIndicator(p), id, createContentCallback);
            ViewModel.TopicShapeModel.AddPluginIndicator(part);
            return part;
        }

        public IEnumerable<IPluginIndicator> GetPluginIndicators(IPlugin owner)
        {
            return _pluginIndicators.Where(p => p.Owner == owner).ToArray();
        }

        public void Dispose()
        {
            Disposing.RaiseEvent(this, EventArgs.Empty);
            TopicNode.View.IsEditingChanged -= OnIsEditingChanged;
            ActualVisual.Dispose();
        }
    }
}
