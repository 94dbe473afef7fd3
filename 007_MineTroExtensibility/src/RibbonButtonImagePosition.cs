/*
 * Values for IRibbonButton.ImagePosition: one of four sides.
 */
namespace MineTro.Extensibility {
    public enum RibbonButtonImagePosition {
        Left,
        Top,
        Right,
        Bottom
    }
}
