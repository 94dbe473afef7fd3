using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MineTro.Data;
using MineTro.Gui.ViewModel;
using MineTro.Search;
using MineTro.Utils;
using MineTro.Wpf.Controls;

namespace MineTro.Gui.View
{
    /// <summary>
    /// A topic on the map: holds the part that draws the topic and places it where the layout put it.
    /// </summary>
    public class TopicNodeVisual : Canvas
    {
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
        }

        public event EventHandler IsInEditingModeChanged;

        public TopicNode TopicNode
        {
            get { return ViewModel.TopicNode; }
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

        public void Dispose()
        {
            TopicNode.View.IsEditingChanged -= OnIsEditingChanged;
            ActualVisual.Dispose();
        }
    }
}
