/*
 * Stores themes, color sets and font sets as arrays in attached properties. For each kind, a
 * dictionary keyed by Id is built from the array on first access. Load and Save work only on these
 * dictionaries. On commit, each dictionary that was built is written back to its array, keeping
 * only the keys that appear in the id list given by the matching Set...Ids call. A kind whose
 * dictionary was never touched keeps its stored array unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineTro.Extensibility;
using System.Xml.Linq;

namespace MineTro.Data
{
    public class StyleSheet : BaseObject
    {
        private static AttachedProperty themesProperty;

        /// <summary>
        /// This stays null until ThemesDict is first read. OnCommitData checks for that null, so an
        /// untouched kind is never rewritten.
        /// </summary>
        private Dictionary<string, Theme> themesDict;

        private static AttachedProperty colorSetsProperty;
        private Dictionary<string, ColorSet> colorSetDict;

        private static AttachedProperty fontSetsProperty;
        private Dictionary<string, FontSet> fontSetDict;

        internal StyleSheet()
            : base("MineTro.StyleSheet")
        {

        }

        internal StyleSheet(XElement element)
            : base(element)
        {
        }

        private Dictionary<string, Theme> ThemesDict
        {
            get
            {
                // The dictionary is built only once. If the array is replaced afterwards through
                // InternalThemesArray, the change is not seen here until a commit overwrites the
                // array from the dictionary. When two entries share an Id, the later one wins.
                if (themesDict == null)
                {
                    themesDict = new Dictionary<string, Theme>();
                    if (InternalThemesArray != null)
                    {
                        foreach (var t in InternalThemesArray)
                            themesDict[t.Id] = t;
                    }
                }
                return themesDict;
            }
        }

        public Theme[] InternalThemesArray
        {
            get { return GetValue<Theme[]>(themesProperty); }
            set { SetValue(themesProperty, value); }
        }

        public Theme LoadTheme(string id)
        {
            // An unknown id returns null instead of throwing.
            return ThemesDict.ContainsKey(id) ? ThemesDict[id] : null;
        }

        internal bool ContainsTheme(string id)
        {
            return ThemesDict.ContainsKey(id);
        }

        public void SaveTheme(Theme theme)
        {
            // This adds the theme or replaces the entry with the same Id. The dictionary holds
            // this exact object, so later edits to it are written on commit.
            ThemesDict[theme.Id] = theme;
        }

        public ColorSet[] InternalColorSetsArray
        {
            get { return GetValue<ColorSet[]>(colorSetsProperty); }
            set { SetValue(colorSetsProperty, value); }
        }

        private Dictionary<string, ColorSet> ColorSetDict
        {
            get
            {
                // This uses the same lazy build as ThemesDict: it runs once, and a later duplicate
                // Id overwrites an earlier one.
                if (colorSetDict == null)
                {
                    colorSetDict = new Dictionary<string, ColorSet>();
                    if (InternalColorSetsArray != null)
                    {
                        foreach (var t in InternalColorSetsArray)
                            colorSetDict[t.Id] = t;
                    }
                }
                return colorSetDict;
            }
        }

        public ColorSet LoadColorSet(string id)
        {
            return ColorSetDict.ContainsKey(id) ? ColorSetDict[id] : null;
        }

        public void SaveColorSet(ColorSet colorSet)
        {
            // The given object is stored as is, unlike SaveFontSet, which stores a clone.
            ColorSetDict[colorSet.Id] = colorSet;
        }

        public FontSet[] InternalFontSetsArray
        {
            get { return GetValue<FontSet[]>(fontSetsProperty); }
            set { SetValue(fontSetsProperty, value); }
        }

        private Dictionary<string, FontSet> FontSetDict
        {
            get
            {
                // This uses the same lazy build as the other two kinds. Because SaveFontSet stores
                // clones, entries added here are separate from the caller's objects.
                if (fontSetDict == null)
                {
                    fontSetDict = new Dictionary<string, FontSet>();
                    if (InternalFontSetsArray != null)
                    {
                        foreach (var t in InternalFontSetsArray)
                            fontSetDict[t.Id] = t;
                    }
                }
                return fontSetDict;
            }
        }

        public FontSet LoadFontSet(string id)
        {
            return FontSetDict.ContainsKey(id) ? FontSetDict[id] : null;
        }

        public void SaveFontSet(FontSet fontSet)
        {
            //Make a copy of the FontSet, so that the font set stored in the
            //stylesheet is unaffected by changes to the original.
            FontSetDict[fontSet.Id] = fontSet.Clone();
        }

        /// <summary>
        /// These id lists select which saved entries survive the next commit. They must be set
        /// before committing any kind whose dictionary has been built, because Enumerable.Contains
        /// throws on a null list.
        /// </summary>
        private string[] loadedThemeIds;
        internal void SetThemeIds(string[] ids)
        {
            loadedThemeIds = ids;
        }

        private string[] loadedColorSetIds;
        internal void SetColorSetIds(string[] ids)
        {
            loadedColorSetIds = ids;
        }

        private string[] loadedFontSetIds;
        internal void SetFontSetIds(string[] ids)
        {
            loadedFontSetIds = ids;
        }

        protected override void OnCommitData()
        {
            base.OnCommitData();
            // If the themesDict exists, write it.
            if (themesDict != null)
                InternalThemesArray = themesDict.Where((kvp) => loadedThemeIds.Contains(kvp.Key)).Select((kvp) => kvp.Value).ToArray();
            if (colorSetDict != null)
                InternalColorSetsArray = colorSetDict.Where((kvp) => loadedColorSetIds.Contains(kvp.Key)).Select((kvp) => kvp.Value).ToArray();
            if (fontSetDict != null)
                InternalFontSetsArray = fontSetDict.Where((kvp) => loadedFontSetIds.Contains(kvp.Key)).Select((kvp) => kvp.Value).ToArray();
        }

        static StyleSheet()
        {
            // The properties are registered once per type, before any instance can read or write
            // its arrays.
            themesProperty = AttachedProperty.RegisterProperty(null, "STYLESHEET_THEMES_10", typeof(Theme[]));
            colorSetsProperty = AttachedProperty.RegisterProperty(null, "STYLESHEET_COLORSETS", typeof(ColorSet[]));
            fontSetsProperty = AttachedProperty.RegisterProperty(null, "STYLESHEET_FONTSETS", typeof(FontSet[]));
        }
    }
}
