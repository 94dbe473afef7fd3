/*
 * Minimal resource contract that consists of a single string identifier.
 */
namespace MineTro.Extensibility.Resources {
    public interface IResource {
        string Id { get; }
    }
}
