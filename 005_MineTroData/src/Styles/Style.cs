/*
 * Keeps a style's settings in the inherited NestedDictionary under string keys, with typed
 * properties reading and writing those keys, plus a list of StyleParts built from the nested
 * dictionary entries. Styles come from CreateStyle (parts chosen by StyleType), from .NMStyle
 * files, or from an XML clipboard string, and ReadXml replaces both Data and Parts. Applying a
 * style hands the objects to each part in list order. WriteXml first prunes nested dictionaries
 * that no part claims, so saving also changes Data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using MineTro.Data.Utils;
using MineTro.Utils.Logging;

namespace MineTro.Data.Styles {
    public class Style : NestedDictionary, IApplyable, IXmlSerializable, INotifyPropertyChanged {
        /// <summary>
        /// LinkLines, and any type not listed, gets no parts, so CanApply on such a style returns
        /// false.
        /// </summary>
        public static Style CreateStyle(StyleType type) {
            Style style = new Style();
            style.Type = type;
            switch (type) {
                case StyleType.Graphic:
                    style.Parts.Add(new BranchStylePart(style));
                    style.Parts.Add(new GraphicStylePart(style));
                    break;
                case StyleType.Map:
                    style.Parts.Add(new MapStylePart(style));
                    break;
                case StyleType.LinkLines:
                    break;
            }
            return style;
        }
        /// <summary>
        /// A missing directory yields an empty list; subdirectories are searched too, and files
        /// that fail to parse are skipped because LoadFromFile returns null for them.
        /// </summary>
        public static List<Style> LoadFromDirectory(string directory) {
            List<Style> list = new List<Style>();
            if (Directory.Exists(directory)) {
                foreach (string file in Directory.GetFiles(directory, "*.NMStyle", SearchOption.AllDirectories)) {
                    Style style = LoadFromFile(file);
                    if (style != null) {
                        list.Add(style);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Only XmlException is caught, logged and turned into null; any other exception, such as
        /// an unreadable file, reaches the caller.
        /// </summary>
        public static Style LoadFromFile(String file) {
            try {
                using (XmlReader reader = XmlReader.Create(file)) {
                    Style style = new Style();
                    style.ReadXml(reader);
                    return style;
                }
            }
            catch (XmlException ex) {
                Logger.Shared.Log(LogSeverity.Error, ex);
            }
            return null;
        }

        private List<StylePart> _parts = new List<StylePart>();

        public Style() {
            // ID and version go through SetValue, so they live in Data and are written out;
            // ReadXml clears Data, so loaded values replace these defaults.
            ID = Guid.NewGuid();
            StyleVersion = 1f;
        }

        public Boolean IsThemeStyle {
            get { return !String.IsNullOrEmpty(ThemeID); }
        }
        /// <summary>
        /// An auto-property outside Data, so it is never written by WriteXml nor restored by
        /// ReadXml.
        /// </summary>
        public string ThemeID { get; set; }

        public Guid ID {
            // Parses the stored string on every read.
            get { return new Guid(GetValue<String>("NMStyleID")); }
            set { SetValue<String>("NMStyleID", value.ToString()); }
        }
        public String Name {
            get { return GetValue<String>("NMStyleName"); }
            set { SetValue<String>("NMStyleName", value); }
        }
        public Object[] TagsArray {
            get { return GetValue<Object[]>("tags"); }
            set { SetValue<Object[]>("tags", value); }
        }
        /// <summary>
        /// Joins only the string entries with ';' and skips others, e.g. {"a", 5, "b"} gives "a;b";
        /// a null array gives "".
        /// </summary>
        public String Tags {
            get {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (object j in TagsArray ?? new object[0]) {
                    if (j is String) {
                        if (stringBuilder.Length > 0) {
                            stringBuilder.Append(';');
                        }
                        stringBuilder.Append(j as String);
                    }
                }
                return stringBuilder.ToString();
            }
            // Null or empty clears the tags to null; "a;;b" splits to three entries including an
            // empty one.
            set { TagsArray = String.IsNullOrEmpty(value) ? null : value.Split(';'); }
        }
        public void ApplyStyle(System.Collections.IEnumerable objects) {
            ApplyStyle(objects, null);
        }
        /// <summary>
        /// For each own part, the first part of matchingStyle with exactly the same runtime type is
        /// paired with it, or null if none is found or matchingStyle is null.
        /// </summary>
        public void ApplyStyle(System.Collections.IEnumerable objects, Style matchingStyle) {
            foreach (var part in Parts) {
                StylePart matchingPart = null;
                if (matchingStyle != null) {
                    foreach (var p in matchingStyle.Parts) {
                        if (part.GetType() == p.GetType()) {
                            matchingPart = p;
                            break;
                        }
                    }
                }
                part.Apply(objects, matchingPart);
            }
        }
        public bool CanApply(System.Collections.IEnumerable objects) {
            foreach (var part in Parts) {
                if (part.CanApply(objects)) {
                    return true;
                }
            }
            return false;
        }
        protected virtual List<StylePart> Parts { get { return _parts; } }
        public StylePart[] StyleParts { get { return Parts.ToArray(); } }

        /// <summary>
        /// Only nested dictionary entries are candidates; one is removed when no part has its key
        /// as ClassIdentifier. Keys are collected first so Data is not changed while it is
        /// enumerated.
        /// </summary>
        private void CleanUpData() {
            List<String> keysToRemove = new List<string>();
            foreach (var item in Data) {
                if (item.Value is Dictionary<String, Object>) {
                    StylePart part = Array.Find(Parts.ToArray(), p => p.ClassIdentifier == item.Key);
                    if (part == null) {
                        keysToRemove.Add(item.Key);
                    }
                }
            }
            foreach (var k in keysToRemove) {
                Data.Remove(k);
            }
        }

        /// <summary>
        /// A null property name in PropertyChangedEventArgs signals that all properties may have
        /// changed; this runs for every key written, including each one in ReadXml.
        /// </summary>
        public override void SetValue<T>(string key, T value) {
            base.SetValue(key, value);
            if (PropertyChanged != null) {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(null));
            }
        }
        public StyleType Type {
            get { return GetValue<StyleType>("NMStyleType"); }
            set { SetValue<StyleType>("NMStyleType", value); }
        }
        public Single StyleVersion {
            get { return GetValue<Single>("NMStyleVersion"); }
            set { SetValue<Single>("NMStyleVersion", value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region IXMLSerializable Members
        public XmlSchema GetSchema() {
            return null;
        }
        public void ReadXml(XmlReader reader) {
            // Data is filled before parts are built because both Type and the part keys are read
            // from it.
            Data.Clear();
            NMXmlHelper.FillDictionaryFromNSDictionaryNode(Data, reader);
            Parts.Clear();
            foreach (var item in Data) {
                if (item.Value is Dictionary<String, Object>) {
                    // Keys CreatePart does not recognize give null; their entries stay in Data
                    // until WriteXml prunes them.
                    StylePart part = StylePart.CreatePart(item.Key, this);
                    if (part != null) {
                        Parts.Add(part);
                    }
                }
            }
            // graphic styles need the branch and graphic parts
            if (Type == StyleType.Graphic) {
                if (BranchStylePart.GetPart(this) == null) {
                    // The branch part goes first and the graphic part last, matching the order
                    // CreateStyle uses.
                    Parts.Insert(0, new BranchStylePart(this));
                }
                if (GraphicStylePart.GetPart(this) == null) {
                    Parts.Add(new GraphicStylePart(this));
                }
            }
        }
        public void WriteXml(XmlWriter writer) {
            CleanUpData();
            NMXmlHelper.WriteNSDictionary(writer, Data);
        }
        #endregion
        #region Clipboard stuff
        /// <summary>
        /// Goes through WriteXml, so copying also prunes unclaimed entries from this style's Data.
        /// </summary>
        public String XmlCopy() {
            StringBuilder sb = new StringBuilder();

            using (XmlWriter writer = XmlWriter.Create(sb)) {
                WriteXml(writer);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Unlike LoadFromFile, malformed XML here throws XmlException to the caller rather than
        /// returning null.
        /// </summary>
        public static Style FromXmlCopy(String xml) {
            using (TextReader tr = new StringReader(xml)) {
                using (XmlReader reader = XmlReader.Create(tr)) {
                    Style style = new Style();
                    style.ReadXml(reader);
                    return style;
                }
            }
        }
        #endregion
    }
}
