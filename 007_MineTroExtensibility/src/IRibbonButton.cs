/*
 * A GUI command for the ribbon that adds an image position and a small or big image size.
 */
namespace MineTro.Extensibility {
    public interface IRibbonButton : IGuiCommand, INMCommandSource {
        RibbonButtonImagePosition ImagePosition { get; set; }
        RibbonButtonDefaultImageSize ImageSize { get; set; }
    }
}
