/*
 * Display mode: the default view or presentation mode.
 */
namespace MineTro.GUI {
    public enum ViewMode {
        Default,
        PresentationMode,
    };
}
