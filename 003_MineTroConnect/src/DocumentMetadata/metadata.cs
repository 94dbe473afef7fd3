/*
 * Root of a gallery manifest: the documents it lists and a version that rises each time the
 * manifest is generated anew. Read and written with XmlSerializer.
 */
using System.Xml.Serialization;

namespace MineTro.DocumentMetadata
{
    [XmlRoot("metadata")]
    public class metadata
    {
        [XmlElement("document")]
        public documentinfo[] document { get; set; }

        [XmlAttribute]
        public int version { get; set; }

        /// <summary>
        /// Whether version is written; a manifest read without it counts as having none.
        /// </summary>
        [XmlIgnore]
        public bool versionSpecified { get; set; }
    }
}
