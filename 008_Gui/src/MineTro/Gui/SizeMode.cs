/*
 * Two sizing modes for a view: Scrollable and RatioStretch.
 */
namespace MineTro.GUI {
    public enum SizeMode {
        Scrollable,
        RatioStretch,
    };
}
