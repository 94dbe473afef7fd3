/*
 * Three zoom modes for a slide; Normal, at zero, is the default.
 */
namespace MineTro.Data
{
    public enum SlideZoomMode
    {
        Normal,
        Distant,
        CloseUp
    }
}
