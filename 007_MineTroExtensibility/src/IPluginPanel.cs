/*
 * A topic visual part that wraps one UIElement, placed at a top or bottom PluginPanelLocation.
 */
#region

using System.Windows;

#endregion

namespace MineTro.Extensibility {
    public interface IPluginPanel : ITopicNodeVisualPart {
        UIElement Element { get; }
    }
}
