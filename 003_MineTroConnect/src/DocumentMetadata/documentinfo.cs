/*
 * One document of a gallery manifest: its texts, where it lies, the hash that tells whether it
 * changed, the gallery category it is shown under and its maps.
 */
using System.Xml.Serialization;

namespace MineTro.DocumentMetadata
{
    public class documentinfo
    {
        public string title { get; set; }

        public string tags { get; set; }

        public string description { get; set; }

        public string url { get; set; }

        public string filehash { get; set; }

        public string category { get; set; }

        [XmlElement("map")]
        public mapinfo[] map { get; set; }
    }
}
