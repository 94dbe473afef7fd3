/*
 * Builds a circle whose diameter is eight times the scale, filled or outlined by a flag set at
 * construction. Its top touches the origin, and its bottom point is returned as the attach point.
 */
using System.Windows;
using System.Windows.Media;
using MineTro.Gui.LinkLines;

class FlaggedTerminatorTwo : ILineTerminatorProvider
{
    private readonly bool _isFill;

    public FlaggedTerminatorTwo(bool isFill)
        : base()
    {
        _isFill = isFill;
    }

    #region ILineTerminatorProvider Members

    public string TerminatorName
    {
        get { return  _isFill ? ResourceStrings.GetDecodedString(21867) : ResourceStrings.GetDecodedString(21861); }
    }

    public Geometry CreateTerminator(double scale, out Point connectPoint)
    {
        var scaledWidth = 4.0 * scale;

        connectPoint = new Point(0, scaledWidth * 2);

        var streamGeometry = new StreamGeometry();
        using (var streamGeometryContext = streamGeometry.Open())
        {
            streamGeometryContext.BeginFigure(new Point(0, 0), _isFill, true);
            // Each arc joins two points one diameter apart with a radius of half that distance, so
            // each draws a half circle. At scale 1 the radius is 4 and the attach point is (0,8).
            streamGeometryContext.ArcTo(new Point(0, scaledWidth * 2), new Size(scaledWidth, scaledWidth), 0, true, SweepDirection.Counterclockwise, true, true);
            streamGeometryContext.ArcTo(new Point(0, 0), new Size(scaledWidth, scaledWidth), 0, true, SweepDirection.Counterclockwise, true, true);
        }

        return streamGeometry;
    }

    #endregion
}
