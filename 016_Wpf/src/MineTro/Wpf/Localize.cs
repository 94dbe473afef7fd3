/*
 * Markup extension that turns `Text`, normalized on assignment, into a localized string looked up
 * together with `Comment`. With `HasInlineElements` set, the localized string is instead parsed as
 * XAML content of a `TextBlock`, and that new element is returned. Text can be written between the
 * tags or passed to the constructor.
 */
using System;
using System.IO;
using System.Windows.Markup;
using System.Xml;

using MineTro.Extensibility;

namespace MineTro.Wpf {
    /// <summary>
    /// Text written as element content carries line breaks and indentation from the markup, which
    /// `SuperTrim` removes.
    /// </summary>
    [ContentProperty( "Text" )]
    public class Localize : MarkupExtension {
        private string m_Text;
        private bool m_HasInlineElements;
        private string m_Comment;

        public Localize() {}

        public Localize( string text ) {
            Text = text;
        }

        public bool HasInlineElements {
            get { return m_HasInlineElements; }
            set { m_HasInlineElements = value; }
        }

        public string Text {
            get { return m_Text; }
            set { 
                // A null value fails inside `SuperTrim`, so `Text` must not be set to null.
                m_Text = SuperTrim(value);
            }
        }

        public string Comment {
            get { return m_Comment; }
            set { m_Comment = value; }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var txt = GetLocalizedText();
            if( HasInlineElements ) {
                // The localized text is inserted unescaped, so it must be well-formed inline XAML.
                // A stray `<` or `&` makes the load throw. Each call creates a new `TextBlock`.
                var xaml = string.Format(@"<TextBlock xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">{0}</TextBlock>", txt );
                using(var reader = new StringReader(xaml)) {
                    return XamlReader.Load(XmlReader.Create(reader));
                }
            }
            return txt;
        }

        private string GetLocalizedText() {
            // In markup extension syntax a comma separates arguments, so a `~` in the text stands
            // for a comma and is turned back into one before the lookup.
            return LocalizedTextManager.Instance.GetLocalizedText( Text.Replace( '~', ',' ), Comment );
        }

        /// <summary>
        /// Gets the text with repeating newline,carriage,tab chars removed.
        /// By default trim does not have any clue, why there could be 2 spaces
        ///  next to eachother around when a newline was removed. Trim hardly
        /// seems to understand eol.
        /// </summary>
        /// <returns></returns>
        public static string SuperTrim( string value ) {
            // Line breaks and tabs become spaces, so "a\r\n\tb" becomes "a   b" and then "a b".
            value = value.Replace( '\r', ' ' ).Replace( '\n', ' ' ).Replace( '\t', ' ' );
            // A single pass is not enough: three spaces become two after one `Replace`, so the
            // loop repeats until no double space remains. A single leading or trailing space is
            // kept.
            while( value.IndexOf( "  " ) >= 0 ) {
                value = value.Replace( "  ", " " );
            }
            return value;
        }
    }
}
