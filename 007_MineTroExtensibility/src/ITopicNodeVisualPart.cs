/*
 * Common base for parts attached to a topic visual: a reference back to that visual plus removal
 * of the part.
 */
namespace MineTro.Extensibility {
    public interface ITopicNodeVisualPart {
        ITopicNodeVisual Visual { get; }
        void Remove();
    }
}
