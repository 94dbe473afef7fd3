/*
 * Keeps rich-text formatting as a string-keyed bag of attribute values and exposes each value as a
 * property. A bag can be filled from an XML element's attributes, from a paragraph's alignment, or
 * through the setters. The static helpers attach bags to WPF Runs through Run.Tag, cloning as they
 * go so that each run owns its own instance. Every setter funnels into SetAttributeValue, which
 * removes a key rather than storing a null or empty value; every getter returns null for an absent
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Xml.Linq;
using System.Windows.Media;
using System.Windows;
using System.Collections;

namespace MineTro.Data
{
    public class NMTextAttributes
    {
        /// <summary>
        /// The setters never leave null or empty values here, but the XML constructor, Clone and
        /// writes through XmlAttributes add values without that check.
        /// </summary>
        private Dictionary<string, string> _xmlAttributes = new Dictionary<string, string>();

        public static readonly String[] ParagraphAttributeKeys = new[] {
            "Alignment",
            "FirstLineHeadIndent",
            };

        public NMTextAttributes() { }

        public NMTextAttributes(XElement node)
        {
            // Only attributes without a namespace are kept, keyed by local name; an element cannot
            // carry two such attributes with the same name, so Add meets no duplicates.
            foreach (XAttribute att in node.Attributes())
            {
                if(String.IsNullOrEmpty(att.Name.NamespaceName))
                    _xmlAttributes.Add(att.Name.LocalName, att.Value);
            }
        }

        public NMTextAttributes(Paragraph para)
        {
            FlowDocument document = para.Parent as FlowDocument;
            // Alignment is stored only when it differs from the owning FlowDocument's; a paragraph
            // whose parent is not a FlowDocument, such as one inside a list or table, gets an
            // empty set.
            if(document == null || document.TextAlignment == para.TextAlignment)
                return;
            // This goes through the Alignment setter, so TextAlignment.Justify is stored as
            // "Justified".
            this.Alignment = para.TextAlignment.ToString();
        }

        /// <summary>
        /// Each run gets its own clone, so a later edit to one run's attributes changes neither the
        /// other runs nor atts.
        /// </summary>
        public static void SetNMAttributes(TextSelection selection, NMTextAttributes atts)
        {
            var runs = GetRunsFromTextSelection(selection);
            foreach (var run in runs)
            {
                run.Tag = atts.Clone();
            }
        }

        /// <summary>
        /// Steps forward through context positions from the selection start while they stay inside
        /// the selection, and collects each Run a position lies in; the HashSet keeps a run met at
        /// several positions only once.
        /// </summary>
        private static IEnumerable<Run> GetRunsFromTextSelection(TextSelection selection)
        {
            var textPointer = selection.Start;
            HashSet<Run> result = new HashSet<Run>();
            while (textPointer != null && selection.Contains(textPointer))
            {
                Run selectedRun = textPointer.Parent as Run;
                if (selectedRun != null)
                    result.Add(selectedRun);
                textPointer = textPointer.GetNextContextPosition(LogicalDirection.Forward);
            }
            return result;
        }

        public static NMTextAttributes GetNMAttributes(TextSelection selection)
        {
            // Only the run at the selection start is read, so a selection spanning several runs
            // reports the first one; a start outside any Run yields null.
            Run run = selection.Start.Parent as Run;
            return GetNMAttributes(run);
        }

        /// <summary>
        /// Always leaves a fresh NMTextAttributes in run.Tag. A missing tag, or a Tag of another
        /// type, is replaced by an empty set; an existing one is replaced by a clone, so edits to
        /// the returned object touch only this run.
        /// </summary>
        public static NMTextAttributes GetNMAttributes(Run run)
        {
            if (run == null)
                return null;
            var atts = run.Tag as NMTextAttributes;
            if (atts == null)
            {
                atts = new NMTextAttributes();
                run.Tag = atts;
            }
            else
            {
                atts = atts.Clone();
                run.Tag = atts;
            }
            // Only right-to-left is written here; a left-to-right run keeps whatever
            // BaseWritingDirection its tag already held.
            if (run.FlowDirection == FlowDirection.RightToLeft)
                atts.BaseWritingDirection = run.FlowDirection.ToString();
            return run.Tag as NMTextAttributes;
        }

        public string BackgroundColor
        {
            get { return ValueForAttribute("BackgroundColor"); }
            set { SetAttributeValue("BackgroundColor", value); }
        }

        public string FontSize
        {
            get { return ValueForAttribute("FontSize"); }
            set { SetAttributeValue("FontSize", value); }
        }

        public string Italic
        {
            get { return ValueForAttribute("Italic"); }
            set { SetAttributeValue("Italic", value); }
        }

        public string Bold
        {
            get { return ValueForAttribute("Bold"); }
            set { SetAttributeValue("Bold", value); }
        }

        /// <summary>
        /// Stored under the key "Color", not "FontColor".
        /// </summary>
        public string FontColor
        {
            get { return ValueForAttribute("Color"); }
            set { SetAttributeValue("Color", value); }
        }

        public string WinFontName
        {
            get { return ValueForAttribute("WinFontName"); }
            set { SetAttributeValue("WinFontName", value); }
        }

        public string WinFontWeight
        {
            get { return ValueForAttribute("WinFontWeight"); }
            set { SetAttributeValue("WinFontWeight", value); }
        }

        public string WinFontStyle
        {
            get { return ValueForAttribute("WinFontStyle"); }
            set { SetAttributeValue("WinFontStyle", value); }
        }

        public string ThemeFont
        {
            get { return ValueForAttribute("ThemeFont"); }
            set { SetAttributeValue("ThemeFont", value); }
        }

        public string MacFontFamily
        {
            get { return ValueForAttribute("MacFontFamily"); }
            set { SetAttributeValue("MacFontFamily", value); }
        }

        public string MacFontName
        {
            get { return ValueForAttribute("MacFontName"); }
            set { SetAttributeValue("MacFontName", value); }
        }

        public string MacFontFace
        {
            get { return ValueForAttribute("MacFontFace"); }
            set { SetAttributeValue("MacFontFace", value); }
        }

        public string MacFontDisplayName
        {
            get { return ValueForAttribute("MacFontDisplayName"); }
            set { SetAttributeValue("MacFontDisplayName", value); }
        }

        public string MacFontWeight
        {
            get { return ValueForAttribute("MacFontWeight"); }
            set { SetAttributeValue("MacFontWeight", value); }
        }

        public string MacFontStyle
        {
            get { return ValueForAttribute("MacFontStyle"); }
            set { SetAttributeValue("MacFontStyle", value); }
        }

        /// <summary>
        /// Setting each value to null removes its key through SetAttributeValue.
        /// </summary>
        public void UnsetMacFonts()
        {
            MacFontFamily = null;
            MacFontDisplayName = null;
            MacFontFace = null;
            MacFontName = null;
            MacFontWeight = null;
            MacFontStyle = null;
        }

        /// <summary>
        /// The getter returns None for a missing value and Single for "Single" in any case; every
        /// other value, such as "double" or "Thick", reads as Double. The setter removes the key
        /// for None and otherwise stores the enum name.
        /// </summary>
        public UnderlineStyle UnderlineStyle
        {
            get
            {
                string val = ValueForAttribute("UnderlineStyle");
                if (String.IsNullOrEmpty(val))
                    return UnderlineStyle.None;
                if (val.Equals("Single", StringComparison.OrdinalIgnoreCase))
                    return UnderlineStyle.Single;
                return UnderlineStyle.Double;
            }
            set
            {
                string val = null;
                switch (value)
                {
                    case UnderlineStyle.None:
                        break;
                    default:
                        val = value.ToString();
                        break;
                }
                SetAttributeValue("UnderlineStyle", val);
            }
        }

        public string UnderlineColor
        {
            get { return ValueForAttribute("UnderlineColor"); }
            set { SetAttributeValue("UnderlineColor", value); }
        }

        public string UnderlinePattern
        {
            get { return ValueForAttribute("UnderlinePattern"); }
            set { SetAttributeValue("UnderlinePattern", value); }
        }

        /// <summary>
        /// Uses the same mapping as UnderlineStyle: missing means None, "Single" in any case means
        /// Single, and anything else means Double.
        /// </summary>
        public StrikethroughStyle StrikethroughStyle
        {
            get
            {
                string val = ValueForAttribute("StrikethroughStyle");
                if (String.IsNullOrEmpty(val))
                    return StrikethroughStyle.None;
                if (val.Equals("Single", StringComparison.OrdinalIgnoreCase))
                    return StrikethroughStyle.Single;
                return StrikethroughStyle.Double;
            }
            set
            {
                string val = null;
                switch (value)
                {
                    case StrikethroughStyle.None:
                        break;
                    default:
                        val = value.ToString();
                        break;
                }
                SetAttributeValue("StrikethroughStyle", val);
            }
        }

        /// <summary>
        /// The property name is spelled StrikeThrough, while the stored key is
        /// "StrikethroughColor".
        /// </summary>
        public string StrikeThroughColor
        {
            get { return ValueForAttribute("StrikethroughColor"); }
            set { SetAttributeValue("StrikethroughColor", value); }
        }

        public string StrikeThroughPattern
        {
            get { return ValueForAttribute("StrikethroughPattern"); }
            set { SetAttributeValue("StrikethroughPattern", value); }
        }

        public string SuperScript
        {
            get { return ValueForAttribute("SuperScript"); }
            set { SetAttributeValue("SuperScript", value); }
        }

        public string Hyperlink
        {
            get { return ValueForAttribute("Hyperlink"); }
            set { SetAttributeValue("Hyperlink", value); }
        }

        public string Alignment
        {
            get { return ValueForAttribute("Alignment"); }
            // WPF's name "Justify" is rewritten to "Justified" on the way in, so setting "Justify"
            // and reading the value back gives "Justified".
            set { SetAttributeValue("Alignment", value == "Justify" ? "Justified" : value); }
        }

        public string BaseWritingDirection
        {
            get { return ValueForAttribute("BaseWritingDirection"); }
            set { SetAttributeValue("BaseWritingDirection", value); }
        }

        public string FirstLineHeadIndent
        {
            get { return ValueForAttribute("FirstLineHeadIndent"); }
            set { SetAttributeValue("FirstLineHeadIndent", value); }
        }

        /// <summary>
        /// Builds a new dictionary holding only those ParagraphAttributeKeys that are present; it
        /// is empty when none are.
        /// </summary>
        public Dictionary<string, string> ParagraphAttributes()
        {
            var dict = new Dictionary<string, string>();
            foreach (string referenceKey in NMTextAttributes.ParagraphAttributeKeys)
            {
                if (_xmlAttributes.ContainsKey(referenceKey))
                    dict[referenceKey] = _xmlAttributes[referenceKey];
            }
            return dict;
        }

        private string ValueForAttribute(string key)
        {
            if (_xmlAttributes.ContainsKey(key))
                return _xmlAttributes[key];
            return null;
        }

        /// <summary>
        /// The old key is removed first, so a null or empty value simply clears the attribute.
        /// </summary>
        private void SetAttributeValue(string key, string value)
        {
            if (_xmlAttributes.ContainsKey(key))
                _xmlAttributes.Remove(key);
            if (String.IsNullOrEmpty(value))
                return;
            _xmlAttributes[key] = value;
        }

        /// <summary>
        /// Copies every key/value pair into a new instance; strings are immutable, so later edits
        /// to either bag do not affect the other.
        /// </summary>
        public NMTextAttributes Clone()
        {
            var atts = new NMTextAttributes();
            foreach (var kv in XmlAttributes)
            {
                atts.XmlAttributes.Add(kv.Key, kv.Value);
            }
            return atts;
        }

        /// <summary>
        /// Exposes the live dictionary itself; writes through it bypass the setters' empty-value
        /// removal and the "Justify" rewrite.
        /// </summary>
        public Dictionary<string, string> XmlAttributes
        {
            get { return _xmlAttributes; }
        }
    }
}
