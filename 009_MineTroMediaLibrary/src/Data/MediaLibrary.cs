/*
 * Describes one media library as read from a manifest. The id, name, description and version
 * travel as XML attributes, and the items travel as a list of element entries under an elements
 * wrapper. LoadFromFile hands deserialization to the shared XML helper. Replacing the Elements
 * collection raises PropertyChanged, so bound views pick up the new list.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using MineTro.Utils.Data;

namespace MineTro.MediaLibrary.Data
{
    [XmlRoot(Namespace = "www.minetro.com", ElementName = "media-library", DataType = "string",
        IsNullable = true)]
    public class MediaLibrary : INotifyPropertyChanged
    {
        private ThreadSafeObservableCollection<Element> _elements;
        private PropertyChangedEventHandler _propertyChanged;

        public MediaLibrary()
        {
            // Every instance starts with an empty collection, so Elements is not null; no handler
            // can be attached yet, so the setter's notification here reaches no one.
            Elements = new ThreadSafeObservableCollection<Element>();
        }

        [XmlAttribute("id")] public string Id { get; set; }

        [XmlAttribute("name")] public string Name { get; set; }

        [XmlAttribute("description")] public string Description { get; set; }

        [XmlAttribute("version")] public int Version { get; set; }

        [XmlArrayItem(typeof (Element), ElementName = "element")]
        [XmlArray("elements")]
        public ThreadSafeObservableCollection<Element> Elements
        {
            get { return _elements; }
            set
            {
                _elements = value;
                FirePropertyChanged("Elements");
            }
        }

        private void FirePropertyChanged(string propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        public static MediaLibrary LoadFromFile(string file)
        {
            return XmlSerialization.LoadFromFile<MediaLibrary>(file);
        }
    }
}
