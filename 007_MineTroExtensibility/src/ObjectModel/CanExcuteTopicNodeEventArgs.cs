/*
 * Asks whether a topic node may be added or removed; a handler sets Cancel to refuse.
 */
namespace MineTro.Extensibility.ObjectModel
{
    public class CanExcuteTopicNodeEventArgs : TopicNodeEventArgs
    {
        public CanExcuteTopicNodeEventArgs(ITopicNode node)
            : base(node)
        {
        }

        public bool Cancel { get; set; }
    }
}
