/*
 * Carries the visual of a topic node that has just been created, for plug-ins to extend.
 */
using System;
namespace MineTro.Extensibility
{
    public class TopicNodeVisualEventArgs : EventArgs
    {
        public TopicNodeVisualEventArgs(ITopicNodeVisual visual)
        {
            this.Visual = visual;
        }

        public ITopicNodeVisual Visual { get; private set; }
    }
}
