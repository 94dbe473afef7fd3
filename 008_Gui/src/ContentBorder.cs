/*
 * Hosts a single UIElement inside a Border so it can act as a node part with a cached measured
 * size and a Location. Setting Content moves the element out of any other Border parent, because a
 * WPF element can have only one parent. It then marks the size stale and raises this class's own
 * SizeChanged. Size re-measures lazily against an unbounded constraint.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MineTro;
using MineTro.Gui.ViewModel.NodeParts;
using MineTro.Utils;

internal class ContentBorder : Border, INodePart
{
    UIElement _drawing;
    bool _sizevalid;
    Size _lastRenderedSize;

    public UIElement Content
    {
        get
        {
            return _drawing;
        }
        set 
        {
            _drawing = value;
            var element = _drawing as FrameworkElement;
            if (element != null && element.Parent != this)
            {
                var b = element.Parent as System.Windows.Controls.Border;
                if (b != null)
                    b.Child = null;
            }
            Child = _drawing;
            _sizevalid = false;
            SizeChanged.RaiseEvent(this, EventArgs.Empty);
        }
    }

    public ContentBorder(UIElement element)
    {
        Content = element;
    }

    #region INodePart

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        // Only raises when the size has already been read through Size and the rendered size
        // differs from the cached one, then stores the new size.
        if (_sizevalid && _lastRenderedSize != sizeInfo.NewSize)
        {
            _sizevalid = true;
            _lastRenderedSize = sizeInfo.NewSize;
            if (SizeChanged != null)
                SizeChanged.RaiseEvent(this, new EventArgs());
        }
    }
    public Size Size
    {
        get
        {
            if (!_sizevalid)
            {
                _sizevalid = true;
                Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                _lastRenderedSize = DesiredSize;
            }
            return _lastRenderedSize;
        }
        private set
        {
            _lastRenderedSize = value;
        }
    }

    private Point _location;

    public Point Location
    {
        get { return _location; }
        set { _location = value; }
    }

    /// <summary>
    /// Hides FrameworkElement.SizeChanged, so subscribers holding a ContentBorder or INodePart
    /// reference get this event instead of WPF's.
    /// </summary>
    public new event EventHandler SizeChanged;

    #endregion
}
