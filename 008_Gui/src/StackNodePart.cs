/*
 * Stacks child node parts in a single row or column and reports the combined size. Adding a child
 * subscribes to its SizeChanged and removing one unsubscribes; either change marks the size dirty
 * and raises this part's own SizeChanged, so changes bubble up through nested stacks. Computing
 * the size also assigns each child's Location, laying the children end to end from the origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MineTro;
using MineTro.Gui.ViewModel.NodeParts;
using MineTro.Utils.Collections.Generic;

internal class StackNodePart : INodePart
{
    #region Fields

    private NMList<INodePart> _children;

    private Orientation _orient;

    private Size _cachedSize;

    private EventHandler _sizeChange;

    private Point _location;

    /// <summary>
    /// Starts true so that the first read of Size computes the layout.
    /// </summary>
    private bool _sizeDirty = true;

    #endregion Fields

    #region Constructors

    public StackNodePart(Orientation child = Orientation.Horizontal)
    {
        _orient = child;
        _children = new NMList<INodePart>();
        _children.ItemAdded += CallBackOnItemAdded;
        _children.ItemRemoved += CallBackOnItemRemoved;
    }

    #endregion Constructors

    #region Public Properties

    internal NMList<INodePart> Parts
    {
        get { return _children; }
    }

    public Orientation Orientation
    {
        get { return _orient; }
    }

    #endregion Public Properties

    #region Private Methods

    private void CallBackOnItemRemoved(object sender, MineTro.Utils.GenericEventArgs<INodePart> genericEventArgs)
    {
        // Detaching here stops a removed child from still triggering a recalculation of this
        // stack.
        genericEventArgs.Value.SizeChanged -= ChildOnSizeChanged;

        _sizeDirty = true;
        _sizeChange.RaiseEvent(this, System.EventArgs.Empty);
    }

    private void CallBackOnItemAdded(object sender, MineTro.Utils.GenericEventArgs<INodePart> genericEventArgs)
    {
        genericEventArgs.Value.SizeChanged += ChildOnSizeChanged;
        _sizeDirty = true;
        _sizeChange.RaiseEvent(this, System.EventArgs.Empty);
    }

    /// <summary>
    /// Raises SizeChanged only when the recomputed size differs from the cached one, so a child
    /// change that leaves the total unchanged does not propagate; the children are still
    /// repositioned by the recompute.
    /// </summary>
    private void ChildOnSizeChanged(object sender, System.EventArgs args)
    {
        _sizeDirty = true;
        Size newSize = CalculateSize();
        if (newSize != _cachedSize)
        {
            _cachedSize = newSize;
            _sizeChange.RaiseEvent(this, new System.EventArgs());
        }
        _sizeDirty = false;
    }

    /// <summary>
    /// Sums widths for horizontal stacking and heights for vertical stacking; the cross dimension
    /// is the largest child's. Horizontal children of 30 by 10 and 20 by 40 are placed at (0,0) and
    /// (30,0) and give 50 by 40; no children give 0 by 0.
    /// </summary>
    private Size CalculateSize()
    {
        if (Orientation == Orientation.Vertical)
        {
            double y = 0;
            double maxWidth = 0;
            foreach (var child in Parts)
            {
                child.Location = new Point(0, y);
                y += child.Size.Height;
                maxWidth = Math.Max(maxWidth, child.Size.Width);
            }
            return new  Size(maxWidth, y);
        }
        else
        {
            double x = 0;
            double maxHeight = 0;
            foreach (var child in Parts)
            {
                child.Location = new Point(x, 0);
                x += child.Size.Width;
                maxHeight = Math.Max(maxHeight, child.Size.Height);
            }
            return  new Size(x, maxHeight);

        }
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
            // Lock-free subscription: the combined delegate is written only if the field still
            // holds the delegate that was read, otherwise the loop retries with the newer value.
            EventHandler eventHandler = _sizeChange;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                var eventHandler3 = (EventHandler)Delegate.Combine(eventHandler2, value);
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
                var eventHandler3 = (EventHandler)Delegate.Remove(eventHandler2, value);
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
            // The flag stays set after the recompute, so every read repeats the layout until a
            // child size change clears it.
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
