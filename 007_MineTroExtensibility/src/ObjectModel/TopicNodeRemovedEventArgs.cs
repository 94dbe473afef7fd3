/*
 * Carries a topic node that has been removed and the parent it was removed from.
 */
using System;

namespace MineTro.Extensibility.ObjectModel
{
    public class TopicNodeRemovedEventArgs : EventArgs
    {
        public TopicNodeRemovedEventArgs(ITopicNode topic, ITopicNode parent)
        {
            this.Topic = topic;
            this.Parent = parent;
        }

        public ITopicNode Topic { get; private set; }

        public ITopicNode Parent { get; private set; }
    }
}
