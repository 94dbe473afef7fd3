/*
 * Turns a string into a WPF element: it escapes the text, wraps pattern matches in link markup,
 * fills a XAML template from the string table and parses the result. Non-string values pass
 * through unchanged, and any failure falls back to a plain wrapping TextBlock.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml;

namespace MineTro.MainApplication.ValueConverters
{
    public class TextToTextBlockWithHyperlinksConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var textBlockText = value as string;
            if (textBlockText == null)
                return value;
            try
            {
                // Escaping first keeps characters such as < and & in the text from being read as
                // XAML markup. The link pattern then runs on the escaped text.
                var escapedText = SecurityElement.Escape(textBlockText);
                string uriString = string.Format(StringTable.LookupString(39416), AddHyperlinks(escapedText));
                using (var sr = new StringReader(uriString))
                {
                    return XamlReader.Load(XmlReader.Create(sr));
                }
            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                // The fallback shows the original unescaped text without links.
                return new TextBlock(new Run(textBlockText)) { TextWrapping = TextWrapping.Wrap };
            }
        }

        private string AddHyperlinks(string text)
        {
            foreach (Match match in Regex.Matches(text, StringTable.LookupString(45430)))
            {
                text = text.Replace(match.Value, ExtensionMethods.FormatWith(StringTable.LookupString(39130), new object[] { match.Value }));
            }
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
