/*
 * Builds a circular line terminator: a full circle of radius 4 × scale centred on the origin,
 * drawn as two half arcs. The line attaches at (0, radius), and only the start variant is filled.
 */
using System.Windows;
using System.Windows.Media;
using MineTro.Gui.LinkLines;

internal class CircleTerminator : ILineTerminatorProvider
{
    private bool isStart;

    public CircleTerminator(bool isStart)
    {
        this.isStart = isStart;
    }

    public string TerminatorName
    {
        get
        {
            return isStart ? "CopchyaLeft" : "CopchyaRight";
        }
    }

    public Geometry CreateTerminator(double scale, out Point connectPoint)
    {
        // For example, scale 2 gives radius 8 and connect point (0, 8).
        double an = 4 * scale;
        connectPoint = new Point(0, an);

        StreamGeometry result = new StreamGeometry();
        using (StreamGeometryContext context = result.Open())
        {
            // isStart is passed as the fill flag, so the start circle is solid and the end circle
            // hollow; the figure is closed.
            context.BeginFigure(new Point(0, -an), isStart, true);
            context.ArcTo(new Point(0, an), new Size(an, an), 0, true, SweepDirection.Counterclockwise, true, true);
            context.ArcTo(new Point(0, -an), new Size(an, an), 0, true, SweepDirection.Counterclockwise, true, true);
        }
        return result;
    }
}
