/*
 * Keeps a list of UI elements laid out as a grid of fixed 16-unit squares, at most five per row,
 * and reports its size to a parent node part. Adding or removing an item marks the cached size
 * dirty and raises SizeChanged, and the next read of Size recomputes the size from the item count.
 * Subscribers attach through a lock-free add/remove pair over the shared handler field.
 */
using System;
using System.Windows;
using MineTro.Gui.ViewModel.NodeParts;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;

namespace MineTro.Gui.ViewModel.NodeParts
{
    public class ActionItemPanelModel : INodePart
    {
        #region Fields

        public const double ACTION_ITEM_SIZE = 16;

        public const int MAX_ITEM_IN_ON_LINE = 5;

        private readonly NMList<UIElement> _items;

        private Size _cachedSize;

        /// <summary>
        /// Starts false, so Size reads as an empty size until the first add or remove marks it
        /// dirty.
        /// </summary>
        private bool _sizeDirty;

        private EventHandler _sizeChange;

        private Point _location;

        #endregion Fields

        #region Constructors

        public ActionItemPanelModel()
        {
            _items = new NMList<UIElement>();
            _items.ItemAdded += OnItemAdded;
            _items.ItemRemoved += OnItemRemoved;
        }

        #endregion Constructors

        #region Public Properties

        internal NMList<UIElement> Items { get { return _items; } }

        #endregion Public Properties

        #region Private Methods

        private void OnItemRemoved(object sender, MineTro.Utils.GenericEventArgs<UIElement> genericEventArgs)
        {
            _sizeDirty = true;
            _sizeChange.RaiseEvent(this, new EventArgs());
        }

        private void OnItemAdded(object sender, MineTro.Utils.GenericEventArgs<UIElement> genericEventArgs)
        {
            _sizeDirty = true;
            _sizeChange.RaiseEvent(this, new EventArgs());
            // Added framework elements are forced to 16 by 16 so that the row arithmetic in
            // CalculateSize matches their real size; other UIElement types keep their own size.
            var frmewm = genericEventArgs.Value as FrameworkElement;
            if (frmewm != null)
            {
                frmewm.Height = ACTION_ITEM_SIZE;
                frmewm.Width = ACTION_ITEM_SIZE;
            }
        }

        private void ChildOnSizeChanged(object sender, EventArgs args)
        {
            _sizeDirty = true;
            Size newSize = CalculateSize();
            if (newSize != _cachedSize)
            {
                _cachedSize = newSize;
                _sizeChange.RaiseEvent(this, new EventArgs());
            }

            _sizeDirty = false;
        }

        private Size CalculateSize()
        {
            // divide between count

            int remainder;

            // Row count rounded up: DivRem gives the whole rows and the remainder, one row is
            // added, and that row is taken back below when nothing is left over. 7 items give 1
            // remainder 2, so 2 rows and 80 by 32; 10 items give 2 remainder 0, so 2 rows; 0 items
            // give 0 by 0.
            int lines = Math.DivRem(_items.Count, MAX_ITEM_IN_ON_LINE, out remainder) + 1; // +1 beceause round down, and if remainder is 0

            int x = lines;
            if (remainder == 0)
            {
                x--;
            }

            // Width uses the full row count once there are five or more items, so it never exceeds
            // 80.
            return new Size(Math.Min(MAX_ITEM_IN_ON_LINE, _items.Count) * ACTION_ITEM_SIZE, x * ACTION_ITEM_SIZE);
        }

        #endregion Private Methods

        #region Public Events

        /// <summary>
        /// Occurs when the size of this View has changed.
        /// </summary>
        public event EventHandler SizeChanged
        {
            add
            {
                // Compare-and-swap loop: combine the handler into a new delegate and store it only
                // if the field still holds the value that was read; if another thread changed it
                // in the meantime, retry with the fresh value.
                EventHandler eventHandler = _sizeChange;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler eventHandler3 = (EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref _sizeChange, eventHandler3, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler eventHandler = _sizeChange;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler eventHandler3 = (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref _sizeChange, eventHandler3, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

        #endregion Public Events

        #region Public Properties

        public Size Size
        {
            get
            {
                if (_sizeDirty)
                {
                    _cachedSize = CalculateSize();
                }
                return _cachedSize;
            }
        }

        public Point Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
            }
        }

        #endregion Public Properties
    }
}
