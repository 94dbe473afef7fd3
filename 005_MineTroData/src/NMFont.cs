/*
 * Represents a font either as a theme font, stored as a font-set name and resolved through an
 * IFontSetProvider, or as a concrete WPF FontFamily. The two kinds determine display name,
 * category and sort order, and a theme name always takes precedence when both are set. Persistence
 * goes through attached properties. On commit the theme name, the Windows face name and the weight
 * are written, and the XML constructor rebuilds the font from whichever stored value it finds
 * first. The Windows face name and weight come from a lazily fetched LOGFONT, with fallbacks when
 * that lookup fails.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;
using MineTro.Extensibility;
using System.Windows;
using MineTro.Utils;

using MineTro.Utils.Drawing;
using MineTro.Utils;

namespace MineTro.Data
{
    public class NMFont : BaseObject, IComparable
    {
        static NMFont()
        {
            _fontFamilyAttachedProperty = AttachedProperty.RegisterProperty(null, "FontFamily", typeof(string));
            _fontWeightAttachedProperty = AttachedProperty.RegisterProperty(null, "FontWeight", typeof(int));
            _thirdPartyFontFamilyAttachedProperty = AttachedProperty.RegisterProperty(null, "ThirdPartyFontFamily", typeof(string));
            _fontSetNameAttachedProperty = AttachedProperty.RegisterProperty(null, PayloadLoader.LookupString(5977), typeof(string));
        }

        private string _fontSetName;
        private FontFamily _systemFont;

        private static NMFont[] _systemFonts;
        private static AttachedProperty _fontFamilyAttachedProperty;
        private static AttachedProperty _fontWeightAttachedProperty;
        private static AttachedProperty _thirdPartyFontFamilyAttachedProperty;
        private static AttachedProperty _fontSetNameAttachedProperty;

        /// <summary>
        /// Built once from the system font families and cached for the life of the process, so
        /// later font installs are not picked up.
        /// </summary>
        public static NMFont[] SystemFonts
        {
            get
            {
                if (_systemFonts == null)
                {
                    var systemFontFamilies = MineTro.Utils.Drawing.Font.GetFontFamiliesFromSystemDrawingFont();
                    _systemFonts = systemFontFamilies.Select(a => new NMFont(a)).ToArray();
                }

                return _systemFonts;
            }
        }

        private LOGFONT _logFont;

        internal NMFont(XElement element)
            : base(element)
        {
            // The stored FontFamily value takes precedence, then the third-party family. The theme
            // name is used only when neither family value is present.
            if (_fontFamilyString != null)
                _systemFont = new FontFamily(_fontFamilyString);
            else if (_thirdPartyFontFamilyString == null)
                _fontSetName = this.FontSetName;
            else
                _systemFont = new FontFamily(_thirdPartyFontFamilyString);
        }

        public NMFont(FontFamily fontfamily)
            : base("Font")
        {
            _systemFont = fontfamily;
        }

        /// <summary>
        /// The name is stored before validation; a null, empty or unknown theme name throws
        /// NotSupportedException.
        /// </summary>
        public NMFont(string name)
            : base("Font")
        {
            _fontSetName = name;

            if (string.IsNullOrEmpty(name) || FontSet.ThemeNames.IndexOf(name) == -1)
                throw new NotSupportedException("Invalid Font: {0}".FormatWith(name));
        }

        internal NMFont(string themeName, FontFamily font)
            : base("Font")
        {
            _fontSetName = themeName;
            _systemFont = font;
        }

        /// <summary>
        /// With a theme name, the provider decides the family, even when a concrete family was also
        /// supplied.
        /// </summary>
        public FontFamily GetFontFamily(IFontSetProvider fontSetProvider)
        {
            if (!string.IsNullOrEmpty(_fontSetName))
                return fontSetProvider.FontSet.GetFontFamily(_fontSetName);

            return _systemFont;
        }

        public bool IsThemeFont
        {
            get { return !string.IsNullOrEmpty(_fontSetName); }
        }

        public string Name
        {
            get
            {
                if (IsThemeFont)
                    return _fontSetName;

                return _systemFont.Source;
            }
        }

        /// <summary>
        /// Theme fonts show as "name (resolved family)" so the user sees what the theme maps to.
        /// </summary>
        public string GetDisplayName(IFontSetProvider fontSetProvider)
        {
            var font = GetFontFamily(fontSetProvider);

            if (IsThemeFont)
                return "{0} ({1})".FormatWith(_fontSetName, font.Source);

            return font.Source;
        }

        public string Category
        {
            get
            {
                if (string.IsNullOrEmpty(_fontSetName))
                    return AllFontsCategoryString;

                return ThemeFontsCategoryString;
            }
        }

        public static string AllFontsCategoryString
        {
            get { return ("All Fonts").Localize(); }
        }

        public static string ThemeFontsCategoryString
        {
            get { return ("Theme Fonts").Localize(); }
        }

        public override string ToString()
        {
            return Name;
        }

        #region Styles

        internal FontFamily InternalFontFamily { get { return _systemFont; } }
        /// <summary>
        /// Clone an instance of NMFont.
        /// </summary>
        public NMFont Clone()
        {
            // Goes through ToXml and the XML constructor, so the clone carries only what the
            // serialized form holds.
            return new NMFont(new XElement(XElement.Parse(ToXml())));
        }

        /// <summary>
        /// A failed lookup is swallowed and leaves the cache null, so it is tried again on the next
        /// access.
        /// </summary>
        private LOGFONT LogFont
        {
            get
            {
                if (_logFont == null && _systemFont != null)
                {
                    try
                    {
                        _logFont = MineTro.Utils.Drawing.Font.GetLogFont(_systemFont.Source);
                    }
                    catch (Exception) { }
                }

                return _logFont;
            }
        }

        public string GetWindowsFontName()
        {
            if (LogFont != null)
                return LogFont.lfFaceName;

            return _systemFont.Source;
        }

        public int GetWindowsFontWeight()
        {
            if (LogFont != null)
                return LogFont.lfWeight;

            // 400 is the normal weight in the Windows LOGFONT scale.
            return 400;
        }

        private string _fontFamilyString { get { return GetValue<string>(_fontFamilyAttachedProperty); } }
        private string _thirdPartyFontFamilyString { get { return GetValue<string>(_thirdPartyFontFamilyAttachedProperty); } }

        internal AllocationState AllocationState { get; set; }

        public string FontSetName
        {
            get { return GetValue<string>(_fontSetNameAttachedProperty); }
            internal set
            {
                // Checked only in debug builds: the name may be assigned only while the font is in
                // the Reserved allocation state.
                Debug.Assert(AllocationState == AllocationState.Reserved);
                SetValue(_fontSetNameAttachedProperty, value);
            }
        }

        /// <summary>
        /// A font built from a theme name and a concrete family writes both values, and the XML
        /// constructor then restores it from the FontFamily value first.
        /// </summary>
        protected override void OnCommitData()
        {
            base.OnCommitData();

            if (IsThemeFont)
            {
                SetValue(_fontSetNameAttachedProperty, Name);
            }

            if (_systemFont != null)
            {
                SetValue(_fontFamilyAttachedProperty, GetWindowsFontName());
                SetValue(_fontWeightAttachedProperty, GetWindowsFontWeight());
            }
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// obj is expected to be an NMFont. Theme fonts sort before all other fonts and keep the
        /// order of FontSet.ThemeNames, while other fonts sort by name using culture-sensitive
        /// comparison.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = obj as NMFont;

            if (IsThemeFont)
            {
                if (other.IsThemeFont)
                    return FontSet.ThemeNames.IndexOf(_fontSetName) - FontSet.ThemeNames.IndexOf(other._fontSetName);

                return -1;
            }

            if (other.IsThemeFont)
                return 1;

            return string.Compare(Name, other.Name);
        }

        #endregion
    }
}
