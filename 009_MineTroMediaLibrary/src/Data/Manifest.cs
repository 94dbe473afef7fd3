using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace MineTro.MediaLibrary.Data
{
	[XmlRoot(Namespace = "www.minetro.com", ElementName = "media-library-manifest", DataType = "string", IsNullable = true)]
	public class Manifest
	{
		private Collection<ManifestLibraryDescription> libraries;
		private string id;

		public Manifest()
		{
			Libraries = new Collection<ManifestLibraryDescription>();
		}

		[XmlAttribute("id")]
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		[XmlArray("libraries")]
		[XmlArrayItem(typeof(ManifestLibraryDescription), ElementName = "library")]
		public Collection<ManifestLibraryDescription> Libraries
		{
			get { return libraries; }
			set { libraries = value; }
		}

		/// <summary>
		/// Gets the current manifest from file.
		/// </summary>
		/// <param name="file">The file.</param>
		public static Manifest FromFile(string file)
		{
			var manifestSerializer = new XmlSerializer(typeof (Manifest));
			// Documents carrying a DTD are rejected and no external resources are resolved, so
			// reading depends only on the file's own content.
			var readerSettings = new XmlReaderSettings {DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null};

			using (var fileStream = File.OpenRead(file))
			using (var reader = XmlReader.Create(fileStream, readerSettings))
			{
				return (Manifest) manifestSerializer.Deserialize(reader);
			}
		}
	}
}
