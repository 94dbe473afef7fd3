/*
 * Keeps rings drifting around the edges of an XCanvas: each ring is sized from the canvas, placed
 * apart from the others, then runs its own endless cycle of waiting, fading out, jumping to a new
 * relative position and fading back in.
 */
using System;
using System.Linq;
using System.Windows;
using Artefact.Animation;
using MineTro.Wpf.Controls;

class SpotLightAnimator : IDisposable
{
    readonly XCanvas _element;
    readonly FrameworkElement[] _rings;

    readonly double _min;
    readonly double _max;

    readonly double _radio;
    readonly double _fade;

    private static Random _random = new Random();

    /// <summary>
    /// _element must be assigned before ResizeRings reads it; rings are placed one by one, so later
    /// rings keep their distance from earlier ones.
    /// </summary>
    public SpotLightAnimator(XCanvas element, FrameworkElement[] rings, double minPosition, double maxPosition, double ringRelativeSize, double ringOpacity)
    {
        _min = minPosition;
        _max = maxPosition;

        _radio = ringRelativeSize;
        _fade = ringOpacity;

        element.SizeChanged += element_SizeChanged;

        _element = element;
        _rings = rings;

        ResizeRings();

        foreach (var ring in _rings)
        {
            ring.Opacity = _fade;
            MoveRing(ring, true);
            ScheduleFade(ring);
        }

        AnimationScopes.Register(this);
    }

    public SpotLightAnimator(XCanvas element, FrameworkElement[] rings)
        : this(element, rings, 0.1, 0.2, 1.5, 0.5)
    {
    }

    /// <summary>
    /// Retries until the point is at least 0.3 from the current one (skipped when initial) and 0.6
    /// from every other ring.
    /// </summary>
    void MoveRing(UIElement element, bool initial = false)
    {
        var current = new Point(XCanvas.GetXRelative(element), XCanvas.GetYRelative(element));
        var position = GetNewPosition();

        while ((!initial && (position - current).Length < 0.3) || !IsFarFromOthers(element, position, initial))
        {
            position = GetNewPosition();
        }

        XCanvas.SetXRelative(element, position.X);
        XCanvas.SetYRelative(element, position.Y);
    }

    bool IsFarFromOthers(UIElement element, Point position, bool initial)
    {
        foreach (var ring in _rings)
        {
            if (ring == element) continue;

            var point = new Point(XCanvas.GetXRelative(ring), XCanvas.GetYRelative(ring));
            // During initial placement, rings with NaN coordinates have not been placed yet and
            // are ignored.
            if (initial && (double.IsNaN(point.X) || double.IsNaN(point.Y))) continue;

            if ((point - position).Length < 0.6) return false;
        }

        return true;
    }

    void ScheduleFade(UIElement element)
    {
        // Waits 5000 to 34000 (Next(30) gives 0–29), fades to 0 over 1, moves while invisible,
        // fades back to _fade, then schedules again.
        new Timeout(5000 + 1000 * _random.Next(30), true).Complete += delegate
        {
            var duration = 1;
            ArtefactAnimator.AddEase(element, UIElement.OpacityProperty, 0, duration).Complete += delegate
            {
                MoveRing(element);
                ArtefactAnimator.AddEase(element, UIElement.OpacityProperty, _fade, duration).Complete += delegate { ScheduleFade(element); };
            };
        };
    }

    void element_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        ResizeRings();
    }

    Point GetNewPosition()
    {
        var maxPosition = new Point();

        // X falls in [-_max, _min), [-0.2, 0.1) with defaults, and half the time is mirrored to 1
        // - X, so rings sit near or past an edge; 0.5 gives -0.05 or 1.05.
        maxPosition.X = -_max + (_random.NextDouble() * (_max + _min));
        if (_random.NextDouble() > 0.5) maxPosition.X = 1.0 - maxPosition.X;

        maxPosition.Y = -_max + (_random.NextDouble() * (_max + _min));
        if (_random.NextDouble() > 0.5) maxPosition.Y = 1.0 - maxPosition.Y;

        return maxPosition;
    }

    void ResizeRings()
    {
        // Side is the smaller canvas dimension times _radio: 800×600 with 1.5 gives 900. Before
        // layout ActualWidth is 0, so rings stay at 0 until SizeChanged.
        var wh = Math.Min(_element.ActualHeight, _element.ActualWidth);

        foreach (var ring in _rings)
        {
            ring.Height = ring.Width = wh * _radio;
        }
    }

    #region IDisposable Members

    public void Dispose()
    {
    }

    #endregion
}
