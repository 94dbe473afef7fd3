using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MineTro.Gui.View;
using MineTro.Utils;
using MineTro.Utils.Win32.GlobalHook;
using Vector = System.Windows.Vector;

namespace MineTro.Gui.Controls
{
    public class MoveThumb : Thumb, IDisposable
    {
        public static readonly DependencyProperty IsDefaultProperty =
            DependencyProperty.Register("IsDefault", typeof (bool), typeof (MoveThumb),
                                        new UIPropertyMetadata(true));

        /// <summary>
        /// Gets if the node is dragging.
        /// </summary>
        /// <value>True if the node is dragging, false otherwise.</value>
        private bool _dragging;

        /// <summary>
        /// Start drag position.
        /// </summary>
        private Point _start;

        /// <summary>
        /// Style cache
        /// </summary>
        private static Style _style;

        /// <summary>
        /// Element of this thumb.
        /// </summary>
        private TopicNodeVisual _element;

        #region Element

        /// <summary>
        /// Gets or sets the element.
        /// </summary>
        /// <value>The element.</value>
        private TopicNodeVisual Element
        {
            get { return _element; }
            set { _element = value; }
        }

        #endregion

        #region Constructor MoveThumb(TopicNodeVisual element)

        public MoveThumb(TopicNodeVisual element)
        {
            Element = element;
            DataContext = this;
            Style = _moveThumbStyle;
            DragDelta += _onDragDelta;
            DragCompleted += _onDragCompleted;
            Element.Unloaded += _onElementUnloaded;
        }

        #endregion

        #region Method _onElementUnloaded(object sender, RoutedEventArgs eventArgs)

        /// <summary>
        /// Called when element unloaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void _onElementUnloaded(object sender, RoutedEventArgs eventArgs)
        {
            Dispose();
        }

        #endregion

        #region Method _onDragDelta(object sender, DragDeltaEventArgs eventArgs)

        /// <summary>
        /// Called when drag.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="System.Windows.Controls.Primitives.DragDeltaEventArgs"/> instance containing the event data.</param>
        private void _onDragDelta(object sender, DragDeltaEventArgs eventArgs)
        {
            if (!_dragging)
            {
                _dragging = true;
                Element.ddg();
                HookManager.KeyUp += onEscapeKeyDown;
                _start = Element.TopicNode.View.Location;
            }
            Element.ddh(new Vector(eventArgs.HorizontalChange, eventArgs.VerticalChange));
        }

        #endregion

        #region Method onEscapeKeyDown(object sender, KeyEventArgs eventArgs)

        /// <summary>
        /// Called when a key is released; cancels the drag on Escape.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The key event data.</param>
        private void onEscapeKeyDown(object sender, System.Windows.Forms.KeyEventArgs eventArgs)
        {
            if (eventArgs.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                CancelDrag();
            }
        }

        #endregion

        #region Method _onDragCompleted(object sender, DragCompletedEventArgs eventArgs)

        /// <summary>
        /// Called when drag completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="System.Windows.Controls.Primitives.DragCompletedEventArgs"/> instance containing the event data.</param>
        private void _onDragCompleted(object sender, DragCompletedEventArgs eventArgs)
        {
            if (_dragging)
            {
                _dragging = false;
                HookManager.KeyUp -= onEscapeKeyDown;
                if (eventArgs.Canceled)
                {
                    Element.ddk();
                }
                else
                {
                    Element.ddj();
                }
            }
            IsDefault = !Element.TopicNode.View.LayoutState.HasBeenMoved &&
                            Element.TopicNode.View.LayoutState.Offset.Length == 0;
        }

        #endregion

        #region Property IsDefault

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsDefault
        {
            get { return ((bool) GetValue(IsDefaultProperty)); }
            set { SetValue(IsDefaultProperty, value); }
        }

        #endregion

        #region Method Dispose()

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            if (_element == null)
            {
                return;
            }
            DragDelta -= _onDragDelta;
            DragCompleted -= _onDragCompleted;
            if (_dragging)
            {
                _dragging = false;
                Element.ddk();
            }
            HookManager.KeyUp -= onEscapeKeyDown;
            _element = null;
        }

        #endregion

        #region Property _moveThumbStyle

        private static Style _moveThumbStyle
        {
            get
            {
                return _style
                    ?? (_style = Application.Current.FindResource("MoveThumbStyle") as Style);
            }
        }

        #endregion
    }
}
