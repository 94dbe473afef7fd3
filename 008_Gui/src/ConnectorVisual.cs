using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using MineTro.Gui.ViewModel;

/// <summary>
/// Draws a topic's connector geometry with the line of its parent.
/// </summary>
internal class ConnectorVisual : ConnectorBase2
{
    private readonly Path _path = new Path { IsHitTestVisible = false };

    public override UIElement Visual
    {
        get { return _path; }
    }

    public override void Render(TopicNodeViewModel viewModel)
    {
        var connector = viewModel.Connector as ConnectorBase;
        _path.Data = connector == null ? null : connector.Geometry;
        Pen pen = viewModel.ParentViewModel == null ? null : viewModel.ParentViewModel.Stroke;
        _path.Stroke = pen == null ? null : pen.Brush;
        _path.StrokeThickness = pen == null ? 0 : pen.Thickness;
        _path.StrokeDashArray = pen == null || pen.DashStyle == null ? null : pen.DashStyle.Dashes;
    }
}
