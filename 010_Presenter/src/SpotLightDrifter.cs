/*
 * Moves one ring around the border of an XCanvas: the ring is sized from the canvas and placed at
 * a random edge position, and each move timeout picks a target whose straight path avoids the
 * central square, eases the relative coordinates there and, on completion, schedules the next
 * move, forming an endless loop.
 */
using System;
using System.Windows;
using Artefact.Animation;
using MineTro.Wpf.Controls;

internal class SpotLightDrifter
{
    private const double MinPosition = 0.1;
    private const double MaxPosition = 0.2;
    private const double RelativeSize = 1.5;

    private static Random _random = new Random();

    private readonly XCanvas _element;
    private readonly FrameworkElement _ring;

    public SpotLightDrifter(XCanvas element, FrameworkElement ring)
    {
        element.SizeChanged += element_SizeChanged;

        _element = element;
        _ring = ring;

        ResizeRing();

        var position = GetNewPosition();
        XCanvas.SetXRelative(_ring, position.X);
        XCanvas.SetYRelative(_ring, position.Y);

        ScheduleMove();
    }

    private void ScheduleMove()
    {
        new Timeout(1000 * new Random().Next(0), true).Complete += OnMoveTimeout;
    }

    /// <summary>
    /// current is only read. Targets are redrawn while the segment from current crosses any edge of
    /// the 0.1–0.9 square; from (-0.1, -0.1), target (1.1, 1.1) is rejected while (1.1, -0.1)
    /// passes.
    /// </summary>
    public Point FindFreePoint(ref Point current)
    {
        var predicted = GetNewPosition();

        var border = new Rect(0.1, 0.1, 0.8, 0.8);

        while (LinePassesRectangle(current, predicted, border))
        {
            predicted = GetNewPosition();
        }

        return predicted;
    }

    private static bool LinePassesRectangle(Point l1, Point l2, Rect r)
    {
        Point q;
        if (LinesIntersect(l1, l2, r.TopLeft, r.TopRight, out q)) return true;
        if (LinesIntersect(l1, l2, r.TopRight, r.BottomRight, out q)) return true;
        if (LinesIntersect(l1, l2, r.BottomRight, r.BottomLeft, out q)) return true;
        return LinesIntersect(l1, l2, r.BottomLeft, r.TopLeft, out q);
    }

    /// <summary>
    /// Parametric segment test: ua locates the crossing along the first segment and ub along the
    /// second, and both must lie in [0, 1], endpoints included. A zero n_a means parallel or
    /// degenerate segments, reported as no intersection.
    /// </summary>
    private static bool LinesIntersect(Point l1p1, Point l1p2, Point l2p1, Point l2p2, out Point q)
    {
        double d = (l1p1.Y - l2p1.Y) * (l2p2.X - l2p1.X) - (l1p1.X - l2p1.X) * (l2p2.Y - l2p1.Y);
        double n_a = (l1p2.X - l1p1.X) * (l2p2.Y - l2p1.Y) - (l1p2.Y - l1p1.Y) * (l2p2.X - l2p1.X);

        if (n_a == 0)
        {
            q = new Point();
            return false;
        }

        double n_b = (l1p2.X - l1p1.X) * (l1p1.Y - l2p1.Y) - (l1p1.X - l2p1.X) * (l1p2.Y - l1p1.Y);

        double ua = d / n_a;
        double ub = n_b / n_a;

        if (ua < 0 || ua > 1 || ub < 0 || ub > 1)
        {
            q = new Point();
            return false;
        }

        q = new Point(l1p1.X + (int)(.5 + ua * (l1p2.X - l1p1.X)),
                            l1p1.Y + (int)(.5 + ua * (l1p2.Y - l1p1.Y)));
        return true;
    }

    private Point GetNewPosition()
    {
        var position = new Point();

        // Each axis lands in [-0.2, 0.1) or, mirrored half the time, (0.9, 1.2], so positions
        // never fall inside FindFreePoint's border square.
        position.X = -MaxPosition + _random.NextDouble() * (MinPosition + MaxPosition);
        if (_random.NextDouble() > 0.5) position.X = 1.0 - position.X;

        position.Y = -MaxPosition + _random.NextDouble() * (MinPosition + MaxPosition);
        if (_random.NextDouble() > 0.5) position.Y = 1.0 - position.Y;

        return position;
    }

    private void element_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        ResizeRing();
    }

    private void ResizeRing()
    {
        var wh = Math.Min(_element.ActualHeight, _element.ActualWidth);
        // Ring side is 1.5 times the smaller canvas dimension.
        _ring.Height = _ring.Width = wh * RelativeSize;
    }

    private void OnMoveTimeout(Timeout timeout)
    {
        var current = new Point(XCanvas.GetXRelative(_ring), XCanvas.GetYRelative(_ring));
        var target = FindFreePoint(ref current);

        // Duration scales with distance, shortened by up to 30 percent: a move of 1.2 gives 36
        // before the factor and 25.2 to 36 after.
        var duration = (target - current).Length * 30 * (1 - _random.NextDouble() * 0.3);

        ArtefactAnimator.AddEase(_ring,
            new object[] { XCanvas.XRelativeProperty, XCanvas.YRelativeProperty },
            new object[] { target.X, target.Y },
            duration).Complete += OnMoveComplete;
    }

    private void OnMoveComplete(EaseObject ease, double percent)
    {
        ScheduleMove();
    }
}
