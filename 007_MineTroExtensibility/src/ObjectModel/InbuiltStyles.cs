/*
 * Three built-in highlight styles accepted by ITopicNode.SetStyle, numbered from zero.
 */
namespace MineTro.Extensibility.ObjectModel {
    public enum InbuiltStyles {
        Highlight1 = 0,
        Highlight2 = 1,
        Highlight3 = 2
    }
}
