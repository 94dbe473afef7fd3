/*
 * Carries the topic node an object model event is about.
 */
using System;

namespace MineTro.Extensibility.ObjectModel
{
    public class TopicNodeEventArgs : EventArgs
    {
        public TopicNodeEventArgs(ITopicNode node)
        {
            this.Node = node;
        }

        public ITopicNode Node { get; private set; }
    }
}
