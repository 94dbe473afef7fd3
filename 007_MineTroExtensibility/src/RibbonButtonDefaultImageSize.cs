/*
 * Values for IRibbonButton.ImageSize: small or big.
 */
namespace MineTro.Extensibility {
    public enum RibbonButtonDefaultImageSize {
        Small,
        Big
    }
}
