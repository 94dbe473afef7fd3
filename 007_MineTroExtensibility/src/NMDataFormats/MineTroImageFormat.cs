/*
 * The clipboard and drag-and-drop format name under which the media library hands on a resource id.
 */
namespace MineTro.Extensibility.NMDataFormats
{
    public static class MineTroImageFormat
    {
        public const string Name = "MineTro.MineTroImageFormat";
    }
}
