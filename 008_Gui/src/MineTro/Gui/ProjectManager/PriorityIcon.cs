/*
 * Draws a 22×22 circular badge that shows an integer, filled with one of nine colours picked by
 * that integer. The static constructor builds two parallel brush tables and registers the Value
 * dependency property. A change to Value triggers _UpdateValue, which draws the circle and centred
 * text into a new DrawingVisual and sets it as Child. The constructor also draws once, so the
 * default value is shown before any change. Values outside 1–9 get a red fill and white text.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace MineTro.Gui.ProjectManager;

public class PriorityIcon : MyVisualHost
{
    public const double ICON_HEIGHT = 22;
    public const double ICON_WIDTH = 22;

    private static readonly Brush[] _fillBrushes;
    private static readonly Brush[] _textBrushes;

    public static DependencyProperty ValueProperty;

    static PriorityIcon()
    {
        // Indexed by Value - 1, so entry 0 is priority 1 and entry 8 is priority 9.
        _fillBrushes = new Brush[]
        {
            new SolidColorBrush(Color.FromRgb(229, 105, 108)),
            new SolidColorBrush(Color.FromRgb(255, 215, 0)),
            new SolidColorBrush(Color.FromRgb(255, 255, 0)),
            new SolidColorBrush(Color.FromRgb(144, 238, 144)),
            new SolidColorBrush(Color.FromRgb(173, 216, 230)),
            new SolidColorBrush(Color.FromRgb(0, 0, 139)),
            new SolidColorBrush(Color.FromRgb(139, 0, 139)),
            new SolidColorBrush(Color.FromRgb(255, 140, 0)),
            new SolidColorBrush(Color.FromRgb(139, 0, 0))
        };

        // Parallel to _fillBrushes: black text on the five lighter fills, white text on the four
        // darker ones.
        _textBrushes = new Brush[]
        {
            new SolidColorBrush(Colors.Black),
            new SolidColorBrush(Colors.Black),
            new SolidColorBrush(Colors.Black),
            new SolidColorBrush(Colors.Black),
            new SolidColorBrush(Colors.Black),
            new SolidColorBrush(Colors.White),
            new SolidColorBrush(Colors.White),
            new SolidColorBrush(Colors.White),
            new SolidColorBrush(Colors.White)
        };

        ValueProperty = DependencyProperty.Register(ResourceStrings.GetDecodedString(26212), typeof(int), typeof(PriorityIcon),
            new PropertyMetadata(new PropertyChangedCallback(_OnValueChanged)));

        // Frozen brushes cannot be changed and can be shared by every instance and across threads.
        foreach (var brush in _fillBrushes)
            brush.Freeze();

        foreach (var brush in _textBrushes)
            brush.Freeze();
    }

    public int Value
    {
        get { return (int)GetValue(ValueProperty); }
        set { SetValue(ValueProperty, value); }
    }

    public PriorityIcon()
    {
        // These sizes fix the circle's radius at min(22, 22) / 2 = 11.
        Height = ICON_HEIGHT;
        Width = ICON_WIDTH;

        _UpdateValue();
    }

    private void _UpdateValue()
    {
        var visual = new DrawingVisual();

        using (var context = visual.RenderOpen())
        {
            // The circle is outlined with a 1-unit black pen.
            context.DrawGeometry(_GetFillBrush(), new Pen(Brushes.Black, 1), _GetCircleGeometry());

            var text = new FormattedText(Value.ToString(), Thread.CurrentThread.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(new FontFamily(ResourceStrings.GetDecodedString(26737)), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                16, _GetTextBrush());

            // Centres the text in the circle's bounding square. With diameter 22 and text 9 wide,
            // x = (22 - 9) / 2 = 6.5.
            context.DrawText(text, new Point((_GetRadius() * 2 - text.Width) / 2, (_GetRadius() * 2 - text.Height) / 2));
        }

        Child = visual;
    }

    private Brush _GetTextBrush()
    {
        // Any value outside 1–9, including the default 0, falls back to white.
        if (Value >= 1 && Value <= 9)
            return _textBrushes[Value - 1];

        return Brushes.White;
    }

    private double _GetRadius()
    {
        return Math.Min(Width, Height) / 2;
    }

    private Geometry _GetCircleGeometry()
    {
        var geometry = new StreamGeometry();

        using (var context = geometry.Open())
        {
            double radius = _GetRadius();

            // Two half-circle arcs form the full circle: with radius 11 the path runs from (0,11)
            // to (22,11) and back to (0,11).
            context.BeginFigure(new Point(0, radius), true, true);
            context.ArcTo(new Point(radius * 2, radius), new Size(radius, radius), 0, true, SweepDirection.Counterclockwise, true, true);
            context.ArcTo(new Point(0, radius), new Size(radius, radius), 0, true, SweepDirection.Counterclockwise, true, true);
        }

        // A new geometry is built on each redraw. Freezing it makes it read-only.
        geometry.Freeze();

        return geometry;
    }

    private Brush _GetFillBrush()
    {
        if (Value >= 1 && Value <= 9)
            return _fillBrushes[Value - 1];

        return Brushes.Red;
    }

    /// <summary>
    /// Runs on every change of Value, including changes made through bindings, so the drawing
    /// always matches the current value.
    /// </summary>
    private static void _OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((PriorityIcon)d)._UpdateValue();
    }
}
