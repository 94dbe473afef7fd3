using System;
using System.Collections.Generic;
using System.Windows;
using MineTro.Extensibility;

namespace MineTro.Gui.View
{
    /// <summary>
    /// A panel, action item or indicator that a plug-in put on a topic's visual; removing it takes
    /// it off the visual's list and off the topic's shape.
    /// </summary>
    internal class TopicNodeVisualPart : IPluginPanel, IActionItem, IPluginIndicator
    {
        private readonly ICollection<TopicNodeVisualPart> _parts;

        private readonly Action<TopicNodeVisualPart> _removeFromShape;

        private readonly Func<UIElement> _createPanel;

        private UIElement _panel;

        public TopicNodeVisualPart(ITopicNodeVisual visual, IPlugin owner, UIElement element, ICollection<TopicNodeVisualPart> parts, Action<TopicNodeVisualPart> removeFromShape, string id = null, Func<UIElement> createPanel = null)
        {
            Visual = visual;
            Owner = owner;
            Element = element;
            Id = id;
            _parts = parts;
            _removeFromShape = removeFromShape;
            _createPanel = createPanel;
            parts.Add(this);
        }

        public ITopicNodeVisual Visual { get; private set; }

        public IPlugin Owner { get; private set; }

        public UIElement Element { get; private set; }

        public UIElement Indicator
        {
            get { return Element; }
        }

        public string Id { get; private set; }

        /// <summary>
        /// The indicator's panel, made by the plug-in when it is first shown.
        /// </summary>
        public UIElement Panel
        {
            get
            {
                if (_panel == null && _createPanel != null) {
                    _panel = _createPanel();
                }

                return _panel;
            }
        }

        public void Remove()
        {
            _parts.Remove(this);
            _removeFromShape(this);
        }
    }
}
