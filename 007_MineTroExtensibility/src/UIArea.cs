/*
 * Target areas passed to RegisterGuiCommand and GetGuiCommands, which group GUI commands by
 * location.
 */
namespace MineTro.Extensibility {
    public enum UIArea {
        TopicElements,
        TopicContextMenu,
        Ribbon,
        PluginsMenu,
        ApplicationAreaMenu
    }
}
