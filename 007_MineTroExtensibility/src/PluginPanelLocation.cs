/*
 * Placement choice passed to ITopicNodeVisual.AddPluginPanel: top or bottom.
 */
namespace MineTro.Extensibility {
    public enum PluginPanelLocation {
        Top,
        Bottom
    }
}
