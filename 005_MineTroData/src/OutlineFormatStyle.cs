using MineTro.Utils;
using MineTro.Extensibility;

namespace MineTro.Data
{
    /// <summary>
    /// Defines user-customizable aspects of the outline text formatting properties that occur with the PrimaryNumberedOutline and SecondaryNumberedOutline TopicType.
    /// </summary>
    public class OutlineFormatStyle : AttachedBaseObject
    {
        /// <summary>
        /// Gets the style.
        /// </summary>
        /// <value>The style.</value>
        public string Style
        {
            get
            {
				return GetValue<string>(StyleProperty);
            }

            set
            {
                SetValue(StyleProperty, value);
            }
        }
        private static AttachedProperty StyleProperty = AttachedProperty.RegisterProperty("OutlineStyle",
             typeof(OutlineFormatStyle),
             typeof(string));

        /// <summary>
        /// Gets the separator.
        /// </summary>
        /// <value>The separator.</value>
        public string Separator
        {
            get
            {
				return GetValue<string>(SeparatorProperty);
            }

            set
            {
                SetValue(SeparatorProperty, value);
            }
        }
        private static AttachedProperty SeparatorProperty = AttachedProperty.RegisterProperty("Separator",
             typeof(OutlineFormatStyle),
             typeof(string),
             new AttachedPropertyMetadata("."));

        /// <summary>
        /// Gets the prefix.
        /// </summary>
        /// <value>The prefix.</value>
        public string Prefix
        {
            get
            {
				return GetValue<string>(PrefixProperty);
            }

            set
            {
                SetValue(PrefixProperty, value);
            }
        }
        private static AttachedProperty PrefixProperty = AttachedProperty.RegisterProperty("Prefix",
             typeof(OutlineFormatStyle),
             typeof(string));

        /// <summary>
        /// Gets the suffix.
        /// </summary>
        /// <value>The suffix.</value>
        public string Suffix
        {
            get
            {
				return GetValue<string>(SuffixProperty);
            }

            set
            {
                SetValue(SuffixProperty, value);
            }
        }
        private static AttachedProperty SuffixProperty = AttachedProperty.RegisterProperty("Suffix",
             typeof(OutlineFormatStyle),
             typeof(string));

		private XmlBackedDictionary _store;

        /// <summary>
        /// Initializes a new instance of the <see cref="OutlineFormatStyle"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="store">The store.</param>
		public OutlineFormatStyle(IUndoSource parent, XmlBackedDictionary store)
			: base(parent, store)
		{
			_store = store;
		}

		internal void CopyFrom(OutlineFormatStyle fs)
		{
			Style = fs.Style;
			Separator = fs.Separator;
			Prefix = fs.Prefix;
			Suffix = fs.Suffix;
		}
    }
}
