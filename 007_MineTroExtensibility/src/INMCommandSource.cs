/*
 * Pairs an INMCommand with a parameter object, and both can be set by the caller.
 */
namespace MineTro.Extensibility {
    public interface INMCommandSource {
        INMCommand NMCommand { get; set; }
        object NMCommandParameter { get; set; }
    }
}
