/*
 * Holds display metadata for a plugin, with its logo stored as raw bytes.
 */
namespace MineTro.Extensibility {
    public interface IPluginDescription {
        string Name { get; }
        string Description { get; }
        string Author { get; }
        string Website { get; }
        string EMail { get; }
        byte[] Logo { get; }
    }
}
