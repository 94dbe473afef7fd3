using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using MineTro.DocumentMetadata;

namespace MineTro.MainApplication.MapGallery
{
    /// <summary>
    /// Loads the galleries
    /// </summary>
    class GalleryLoader : LocalGalleryMapLoader
    {
        /// <summary>
        /// Gets the local application directory.
        /// </summary>
        public static String GetLocalApplicationDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                global::StringTable.LookupString(48519));
        }

        /// <summary>
        /// The local gallery file path
        /// </summary>
        public static String GetLocalGalleryFile()
        {
            String value = Path.Combine(GetLocalApplicationDirectory(), global::StringTable.LookupString(48532));
            if(!Directory.Exists(Path.GetDirectoryName(value)))
            {
                 DirectoryInfo info = Directory.CreateDirectory(Path.GetDirectoryName(value));
                 info.Attributes |= FileAttributes.Hidden;
            }
            return value;
        }

        /// <summary>
        /// Determine if it's ok to load the gallery in the background
        /// </summary>
        protected override bool IsLoadingDataInBackground()
        {
            return true;
        }

        /// <summary>
        /// Loads the data for this gallery site
        /// </summary>
        protected override metadata LoadData()
        {
            // Deserialize meta data
            
            using (var fStream = new FileStream(GetLocalGalleryFile(), FileMode.Open))
            using (var reader = XmlReader.Create(fStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                var serializer =
                    new XmlSerializer(typeof (metadata));
                
                return (metadata)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Gets the local full path.
        /// </summary>
        /// <param name="file">The file.</param>
        protected override String GetLocalFullPath(String file)
        {
            return Path.Combine(GetLocalApplicationDirectory(), global::StringTable.LookupString(47223), file);
        }
    }
}
