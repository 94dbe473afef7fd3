/*
 * Maps a topic node from the object model to its ITopicNodeVisual.
 */
#region

using MineTro.Extensibility.ObjectModel;

#endregion

namespace MineTro.Extensibility {
    public interface IUIProvider {
        ITopicNodeVisual GetTopicNodeVisual(ITopicNode node);
    }
}
