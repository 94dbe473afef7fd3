/*
 * The clipboard and drag-and-drop format name under which the media library hands on a resource id.
 */
namespace MineTro.Extensibility.NMDataFormats
{
    public static class MineTroBackgroundImageFormat
    {
        public const string Name = "MineTro.MineTroBackgroundImageFormat";
    }
}
