using System;

namespace MineTro.Data
{
    /// <summary>
    /// A simple extension of EventArgs encapsulating references to a Node and its Parent.
    /// </summary>
    public class TopicNodeRemovedEventArgs : EventArgs
    {
        private TopicNode topic;
        private TopicNode parent;

        public TopicNodeRemovedEventArgs(TopicNode topic, TopicNode parent)
        {
            this.Topic = topic;
            this.Parent = parent;
        }

        public TopicNode Topic
        {
            get { return topic; }
            private set { topic = value; }
        }

        public TopicNode Parent
        {
            get { return parent; }
            private set { parent = value; }
        }
    }
}
