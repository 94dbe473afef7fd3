/*
 * Represents the on-screen form of one topic node, obtained from IUIProvider.GetTopicNodeVisual.
 * Plugins attach three kinds of parts, panels, action items and indicators, and each add and get
 * method takes an owning IPlugin. Every part returned implements ITopicNodeVisualPart, so it
 * points back to this visual and can remove itself.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;

using MineTro.Extensibility.ObjectModel;

#endregion

namespace MineTro.Extensibility {
    public interface ITopicNodeVisual {
        ITopicNode TopicNode { get; }
        IPluginPanel AddPluginPanel(IPlugin owner, UIElement panel, PluginPanelLocation location);
        IEnumerable<IPluginPanel> GetPluginPanels(IPlugin owner);

        IActionItem AddActionItem(IPlugin owner, UIElement content);
        IEnumerable<IActionItem> GetActionItems(IPlugin owner);

        /// <summary>
        /// The indicator element is passed in directly, while the further content comes from a
        /// callback; the panel and action item methods take their element directly.
        /// </summary>
        IPluginIndicator AddPluginIndicator(IPlugin owner, string id, UIElement indicator, Func<UIElement> createContentCallback);
        IEnumerable<IPluginIndicator> GetPluginIndicators(IPlugin owner);
        /// <summary>
        /// Raised for the visual itself, separate from the removal of single parts.
        /// </summary>
        event EventHandler Disposing;
    }
}
