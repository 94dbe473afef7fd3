/*
 * A serializable list of tag entries, read from a library's companion XML file under its own root
 * element.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace MineTro.MediaLibrary.Data
{
	[XmlRoot(Namespace = "www.minetro.com", ElementName = "media-library-translation", DataType = "string",
			IsNullable = true)]
	public class TagsCollection : ObservableCollection<TagsElement>
	{
	}
}
