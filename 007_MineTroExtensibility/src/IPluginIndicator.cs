/*
 * A topic visual part that pairs an indicator element with a panel element under a string id.
 */
#region

using System.Windows;

#endregion

namespace MineTro.Extensibility {
    public interface IPluginIndicator : ITopicNodeVisualPart {
        UIElement Indicator { get; }
        UIElement Panel { get; }
        string Id { get; }
    }
}
