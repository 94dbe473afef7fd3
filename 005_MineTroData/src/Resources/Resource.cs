using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace MineTro.Data.Resources
{
    /// <summary>
    /// Represents a resource that references a file or a URL.
    /// </summary>
    public class Resource : IXElementConvertible, MineTro.Extensibility.Resources.IResource
    {
        /// <summary>
        /// The unique identifier for the resource.
        /// </summary>
        private string _id;

        /// <summary>
        /// The SHA1 hash of the file that the resource is referencing.
        /// </summary>
        private string _sha1Hash;

        /// <summary>
        /// The original filename of the resource that the resource is referencing.
        /// </summary>
        private string _originalFilename;

        /// <summary>
        /// The URL for the resource that the resource is referencing.
        /// </summary>
        private string _url;

        /// <summary>
        /// The fallback URL for the resource that the resource is referencing.
        /// </summary>
        private string _fallbackUrl;

        private string _filePath;

        private string _fallbackFilePath;

        /// <summary>
        /// Child elements that are carried over unchanged when the resource is read and written.
        /// </summary>
        public List<XElement> _innerElements = new List<XElement>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Resource"/> class.
        /// </summary>
        public Resource()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Resource"/> class with the specified SHA1 hash and original filename.
        /// </summary>
        /// <param name="sha1Hash">The SHA1 hash of the resource that this resource is referencing.</param>
        /// <param name="originalFile">The original filename of the resource that this resource is referencing.</param>
        internal Resource(string sha1Hash, string originalFile)
        {
            _id = Guid.NewGuid().ToString();
            _sha1Hash = sha1Hash;
            _originalFilename = originalFile;
        }

        /// <summary>
        /// Gets the unique identifier for this resource.
        /// </summary>
        /// <value>The unique identifier for this resource.</value>
        public string Id
        {
            get { return _id; }
            private set { _id = value; }
        }

        /// <summary>
        /// Gets the SHA1 hash of the resource that this resource is referencing.
        /// </summary>
        /// <value>The SHA1 hash of the resource that this resource is referencing.</value>
        public string Sha1Hash
        {
            get { return _sha1Hash; }
            internal set { _sha1Hash = value; }
        }

        /// <summary>
        /// Gets the original filename of the resource that this resource is referencing.
        /// </summary>
        /// <value>The original filename of the resource that this resource is referencing.</value>
        public string OriginalFilename
        {
            get { return _originalFilename; }
            private set { _originalFilename = value; }
        }

        /// <summary>
        /// Gets or sets the URL that this resource is referencing.
        /// </summary>
        /// <value>The URL that this resource is referencing.</value>
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// Gets or sets the fallback URL that this resource is referencing.
        /// </summary>
        /// <value>The fallback URL that this resource is referencing.</value>
        public string FallbackUrl
        {
            get { return _fallbackUrl; }
            set { _fallbackUrl = value; }
        }

        /// <summary>
        /// Creates an <see cref="XElement"/> that is equivalent to this resource.
        /// </summary>
        /// <returns>The resulting <see cref="XElement"/>.</returns>
        public XElement ToXElement()
        {
            return ToXElement("Resource");
        }

        /// <summary>
        /// Creates an <see cref="XElement"/> that is equivalent to this resource, with the specified name.
        /// </summary>
        /// <param name="name">The name of the resulting element.</param>
        /// <returns>The resulting <see cref="XElement"/>.</returns>
        public XElement ToXElement(string name)
        {
            XElement element = new XElement(name);
            element.SetAttributeValue("Id", Id);

            if (Sha1Hash != null)
            {
                element.SetAttributeValue("Sha1Hash", Sha1Hash);
            }

            element.SetAttributeValue("OriginalFilename", OriginalFilename);

            element.SetAttributeValue("Url", Url);
            element.SetAttributeValue("FallbackUrl", FallbackUrl);

            foreach (XElement innerElement in _innerElements)
            {
                element.Add(innerElement);
            }

            return element;
        }

        /// <summary>
        /// Populates this resouce with the values of the specified <see cref="XElement"/>.
        /// </summary>
        /// <param name="element">The element to populate this object with.</param>
        public void FromXElement(XElement element)
        {
            Id = element.Attribute("Id").GetValue();
            Sha1Hash = element.Attribute("Sha1Hash").GetValue();
            OriginalFilename = element.Attribute("OriginalFilename").GetValue();

            Url = element.Attribute("Url").GetValue();
            FallbackUrl = element.Attribute("FallbackUrl").GetValue();

            if (element.HasElements)
            {
                foreach (XElement innerElement in new List<XElement>(element.Elements()))
                {
                    innerElement.Remove();
                    _innerElements.Add(innerElement);
                }
            }
        }

        internal string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        internal string FallbackFilePath
        {
            get { return _fallbackFilePath; }
            set { _fallbackFilePath = value; }
        }

        /// <summary>
        /// Creates a copy of the Resource
        /// </summary>
        public Resource Clone()
        {
            Resource r = new Resource();
            r.FromXElement(ToXElement());
            r.FallbackFilePath = FallbackFilePath;
            r.FilePath = FilePath;
            return r;
        }
    }
}
