using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml.Serialization;

namespace MineTro.MediaLibrary.Data
{
    /// <summary>
    /// Subclasses the Dependency Object.
    /// </summary>
    public class TagsElement : DependencyObject
    {
        /// <summary>
        /// GuidProperty
        /// </summary>
        public static readonly DependencyProperty GuidProperty =
            DependencyProperty.Register("Guid", typeof (string), typeof (TagsElement),
                                        new UIPropertyMetadata(""));

        /// <summary>
        /// TagsProperty
        /// </summary>
        public static readonly DependencyProperty TagsProperty =
            DependencyProperty.Register("Tags",
                                        typeof (ObservableCollection<string>), typeof (TagsElement),
                                        new UIPropertyMetadata(null));

        /// <summary>
        /// Initializes a new instance of the <see cref="TagsElement"/> class.
        /// </summary>
        public TagsElement()
        {
            Tags = new ObservableCollection<string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TagsElement"/> class.
        /// </summary>
        /// <param name="guid">The guid.</param>
        public TagsElement(string guid) : this()
        {
            Guid = guid;
        }

        /// <summary>
        /// Gets or sets the GUID of the Media.
        /// </summary>
        /// <value>The GUID.</value>
        [XmlAttribute("id")]
        public string Guid
        {
            get { return (string) GetValue(GuidProperty); }
            set { SetValue(GuidProperty, value); }
        }

        /// <summary>
        /// Gets or sets the tags.
        /// </summary>
        /// <value>The tags.</value>
        [XmlIgnore]
        public ObservableCollection<string> Tags
        {
            get { return (ObservableCollection<string>) GetValue(TagsProperty); }
            set { SetValue(TagsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the tags representation.
        /// </summary>
        /// <value>The tags representation.</value>
        [XmlAttribute("tags")]
        public string TagsRepresentation
        {
            get { return ToString(Tags); }
            set { Tags = ParseTagsRepresentation(value); }
        }

        /// <summary>
        /// Converts the string into an Collection of Strings
        /// </summary>
        /// <param name="tags"></param>
        /// <returns></returns>
        private static ObservableCollection<string> ParseTagsRepresentation(string tags)
        {
            var collection = new ObservableCollection<string>();
            if (!string.IsNullOrEmpty(tags))
            {
                //Split
                var components = tags.Split(';');
                //Handle all components
                foreach (string component in components)
                {
                    collection.Add(component.Trim());
                }
            }
            return collection;
        }

        /// <summary>
        /// Converts the tags into a single separated string.
        /// </summary>
        /// <param name="tags"></param>
        /// <returns></returns>
        private static string ToString(IEnumerable<string> tags)
        {
            var representation = "";
            foreach (string tag in tags)
            {
                if (string.IsNullOrEmpty(representation))
                {
                    representation = tag;
                }
                else
                {
                    representation = representation + ";" + tag;
                }
            }

            return representation;
        }
    }
}
