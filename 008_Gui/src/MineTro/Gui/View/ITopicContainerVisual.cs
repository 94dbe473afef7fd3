/*
 * Defines what a host surface for topic visuals must offer: adding, re-layering and removing
 * connector elements and top-layer children, finding the visual for a topic node, and a
 * scroll-correction callback of MapVisual's delegate type.
 */
using System.Windows;
using System.Windows.Controls;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Gui.LinkLines;
using System.Windows.Controls.Primitives;

namespace MineTro.Gui.View
{
    public interface ITopicContainerVisual
    {
        MapVisual.CorrectScrollCallBackDelegate CorrectScrollCallBack { get; set; }

        void AddConnectorVisual(UIElement visual);

        void SetZIndexForConnectorVisual(UIElement uIElement, int zIndex);

        void RemoveConectorVisual(UIElement uiElement);

        bool EnableUserInteraction { get; }

        TopicNodeVisual GetTopicNodeVisual(TopicNode topicNode);
        void AddTopLayerChild(UIElement child);               
        void RemoveTopLayerChild(UIElement child);        
    }
}
