/*
 * One map of a gallery document: its title, the paths of its preview and thumbnail images and
 * the thumbnail's size written as "WIDTHxHEIGHT".
 */
namespace MineTro.DocumentMetadata
{
    public class mapinfo
    {
        public string title { get; set; }

        public string previewimage { get; set; }

        public string thumbnailurl { get; set; }

        public string thumbnailsize { get; set; }
    }
}
