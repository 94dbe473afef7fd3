/*
 * The view that a TopicNodeRenderer draws for: the element whose image is the topic's reflection.
 */
using System.Windows;

internal interface INodeVisual
{
    UIElement RenderTarget { get; }
}
