using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace MineTro.MediaLibrary.Data
{
    /// <summary>
    /// One image, adornment or background image of a media library, as its manifest lists it.
    /// Its files lie relative to <see cref="RootUrl"/>, the folder of the manifest.
    /// </summary>
    public class Element : IElement
    {
        private BitmapSource _imageSource;

        public Element()
        {
            CategoryIds = new ObservableCollection<string>();
        }

        [XmlAttribute("id")] public string Id { get; set; }

        /// <summary>
        /// The name of an <see cref="ElementType"/>.
        /// </summary>
        [XmlAttribute("type")] public string Type { get; set; }

        [XmlAttribute("hash")] public string Hash { get; set; }

        [XmlAttribute("url")] public string Url { get; set; }

        [XmlAttribute("original-filename")] public string OriginalFilename { get; set; }

        [XmlAttribute("fallback-url")] public string FallbackUrl { get; set; }

        [XmlAttribute("thumbnail")] public string Thumbnail { get; set; }

        [XmlIgnore] public string RootUrl { get; set; }

        public string AbsoluteUrl
        {
            get { return ToAbsolute(Url); }
        }

        public string AbsoluteFallbackUrl
        {
            get { return ToAbsolute(FallbackUrl); }
        }

        public string AbsoluteThumbnailUrl
        {
            get { return ToAbsolute(Thumbnail); }
        }

        [XmlArray("categories")]
        [XmlArrayItem("category")]
        public ObservableCollection<string> CategoryIds { get; set; }

        public bool IsBackgroundImage
        {
            get { return Type == ElementType.BackgroundImage.ToString(); }
        }

        /// <summary>
        /// Gets or sets the decoded picture, set once it is loaded in the background.
        /// </summary>
        [XmlIgnore]
        public BitmapSource ImageSource
        {
            get { return _imageSource; }
            set
            {
                _imageSource = value;
                if (ImageSourceChanged != null)
                {
                    ImageSourceChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ImageSourceChanged;

        private string ToAbsolute(string url)
        {
            return string.IsNullOrEmpty(url) || RootUrl == null ? url : Path.Combine(RootUrl, url);
        }
    }
}
