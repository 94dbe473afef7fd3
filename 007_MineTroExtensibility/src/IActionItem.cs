/*
 * Represents a part of a topic node visual, returned by ITopicNodeVisual.AddActionItem, that
 * exposes one WPF UIElement.
 */
#region

using System.Windows;

#endregion

namespace MineTro.Extensibility {
    public interface IActionItem : ITopicNodeVisualPart {
        UIElement Element { get; }
    }
}
