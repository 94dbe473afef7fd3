using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using MineTro.Gui.Presentation;
using MineTro.Utils;

internal class SlideScrollIndicator : Adorner
{
    private readonly SlideList _slideList;
    private double _yTrackingPoint;

    /// <summary>
    ///     Creates an instance of a SlideScrollIndicator.
    /// </summary>
    /// <param name="adornedElement"></param>
    public SlideScrollIndicator(SlideList adornedElement)
        : base(adornedElement)
    {
        _slideList = adornedElement;
    }

    public void SetIndicatorPosition(double y)
    {
        // Set the adorner as visible
        Visibility = Visibility.Visible;

        // Set the tracking point
        _yTrackingPoint = y;

        // Request the adorner to be rendered again
        RenderingHelper.InvalidateRender(this);
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        if (_slideList.ScrollView == null)
        {
            return;
        }

        // Skip drawing when the tracking point lies below the slide list
        if (_slideList.ActualHeight < _yTrackingPoint)
        {
            return;
        }

        Size contentSize = ((UIElement)_slideList.ScrollView.Content).DesiredSize;
        double adornerWidth = contentSize.Width;
        Point adornedElementCoordinates = _slideList
            .ScrollView
            .TranslatePoint(
                new Point(
                    0,
                    0),
                _slideList);


        // Render the adorner lines
        drawingContext.DrawLine(new Pen(Brushes.White, 1),
            new Point(adornedElementCoordinates.X + 4,
                _yTrackingPoint),
            new Point(adornerWidth - 5,
                _yTrackingPoint));

        drawingContext.DrawLine(new Pen(Brushes.Black, 1.5),
            new Point(adornedElementCoordinates.X + 4,
                _yTrackingPoint),
            new Point(adornerWidth - 5,
                _yTrackingPoint));
    }
}
