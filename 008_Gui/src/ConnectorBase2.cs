using System.Windows;
using MineTro.Gui.ViewModel;

/// <summary>
/// The element that shows a topic's connector to its parent on the map.
/// </summary>
internal abstract class ConnectorBase2
{
    public abstract UIElement Visual { get; }

    public abstract void Render(TopicNodeViewModel viewModel);
}
