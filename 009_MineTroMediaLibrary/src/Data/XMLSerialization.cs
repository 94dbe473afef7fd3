using System.IO;
using System.Xml.Serialization;

namespace MineTro.MediaLibrary.Data
{
    /// <summary>
    /// Utility Class
    /// </summary>
    public static class XmlSerialization
    {
        /// <summary>
        /// Loads from file.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        public static T LoadFromFile<T>(string file)
        {
            XmlSerializer serializer = new XmlSerializer(typeof (T));

            using (FileStream fs = File.OpenRead(file))
                return (T) serializer.Deserialize(fs);
        }

        /// <summary>
        /// Writes to file.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">The obj.</param>
        /// <param name="file">The file.</param>
        public static void WriteToFile<T>(T obj, string file)
        {
            XmlSerializer serializer = new XmlSerializer(typeof (T));
            using (var fs = File.Create(file))
                serializer.Serialize(fs, obj);
        }
    }
}
