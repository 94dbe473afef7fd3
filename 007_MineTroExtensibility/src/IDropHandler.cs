/*
 * Defines a drag-and-drop participant: CanAccept tests the incoming WPF data, OnDrop applies a
 * drop to a topic node, and GetVisualID supplies an element.
 */
#region

using System.Windows;

using MineTro.Extensibility.ObjectModel;

#endregion

namespace MineTro.Extensibility {
    public interface IDropHandler {
        bool CanAccept(IDataObject data);

        void OnDrop(ITopicNode topicNode, DragEventArgs e);
        UIElement GetVisualID();
    }
}
