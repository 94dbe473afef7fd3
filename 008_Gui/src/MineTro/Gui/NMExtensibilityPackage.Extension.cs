/*
 * Holds the process-wide static lists of themes, color sets, font sets and ready-made topic styles
 * that the GUI offers and applies. The static constructor creates every collection and fills the
 * style lists at once. Each style pairs a localized name, an optional check of which TopicNode it
 * fits, an action that edits the node's TopicNodeStyle, and a factory for a small preview Map.
 * Themes and sets are read from disk only when Initialize runs: first from a folder beside the
 * entry executable, whose items are flagged built-in, then from a per-user folder under local
 * application data. New custom items are written to, and deleted from, that per-user folder.
 * Lowercased Id caches answer whether an item is already loaded, and each cache is cleared
 * whenever its collection changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

using System.Collections.ObjectModel;
using MineTro.Data;

using MineTro.Utils.Logging;
using MineTro.Extensibility;
using MineTro.Wpf;



namespace MineTro.Gui
{
    /// <summary>
    /// Every member is static and works on the same shared collections. A change made through one
    /// member, such as a theme added by Favorite, is seen by every other caller of this class.
    /// </summary>
    public static class DataProvider
    {
        #region Constructor
        /// <summary>
        /// Runs once, before the first use of any member, so the collections exist before
        /// Initialize or any other caller reaches them. Each style collection is created just
        /// before the initializer that fills it. Swapping those steps would make that initializer
        /// call Add on a null property.
        /// </summary>
        static DataProvider()
        {
            // Initialize the themes
            Themes = new ObservableCollection<Theme>();

            // When the themes collection is modified, invalidate the local themes list.
            Themes.CollectionChanged += (e, o) => { _localThemeIds = null; };

            // Initialize the Color Sets.
            ColorSets = new ObservableCollection<ColorSet>();

            // Initialize the Font Sets.
            FontSets = new ObservableCollection<FontSet>();

            // When the color sets collection is modified, invalidate the local sets list.
            ColorSets.CollectionChanged += (e, o) => { _localColorSetIds = null; };

            // When the font sets collection is modified, invalidate the local sets list.
            FontSets.CollectionChanged += (e, o) => { _localFontSetIds = null; };

            // InitializeLayoutStyles puts the whole-mode choices in BasicLayoutStyles and the
            // repel-distance and children-offset steps in LayoutSpacingStyles, so both lists must
            // exist before the call.
            BasicLayoutStyles = new ObservableCollection<IApplicationStyle>();
            LayoutSpacingStyles = new ObservableCollection<IApplicationStyle>();
            InitializeLayoutStyles();

            // InitializeColorModeStyles adds to all three of these lists, so all three are created
            // before it runs.
            BasicColoringModeStyles = new ObservableCollection<IApplicationStyle>();
            ColoringModeStyles = new ObservableCollection<IApplicationStyle>();
            ColoringArrayStyles = new ObservableCollection<IApplicationStyle>();
            InitializeColorModeStyles();

            // InitializeShapeStyles adds only to ShapeStyles.
            ShapeStyles = new ObservableCollection<IApplicationStyle>();
            InitializeShapeStyles();

            // ConnectionStyles is filled with one style for each connection kind that the
            // initializer sets.
            ConnectionStyles = new ObservableCollection<IApplicationStyle>();
            InitializeConnectionStyles();

            // BoundaryStyles receives fifteen entries: five boundary shapes, each in three margin
            // steps.
            BoundaryStyles = new ObservableCollection<IApplicationStyle>();
            InitializeBoundaryStyles();

            // TopicStyles receives the color groups built in InitializeTopicStyles.
            TopicStyles = new ObservableCollection<IApplicationStyle>();
            InitializeTopicStyles();

            // InitializeEffectStyles adds to both ShadowStyles and ReflectionStyles, so both are
            // created first.
            ShadowStyles = new ObservableCollection<IApplicationStyle>();
            ReflectionStyles = new ObservableCollection<IApplicationStyle>();
            InitializeEffectStyles();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Loads from disk only; the style lists are already filled by the static constructor.
        /// Within each loader the built-in folder is read before the custom one, so the built-in
        /// flag pass runs before any custom item is added. Nothing skips Ids that are already
        /// present, so a second call appends every theme and set again.
        /// </summary>
        public static void Initialize()
        {
            LoadBuiltInThemes();
            LoadColorSets();
            LoadFontSets();
        }

        /// <summary>
        /// Rebuilt on every read from the current user's local application data folder plus a fixed
        /// name from ResourceStrings.
        /// </summary>
        private static string CustomThemeDirectory
        {
            get
            {
                // The folder may not exist yet. Writers create it first, and LoadThemes returns at
                // once when it is missing.
                return Path.Combine(
                    Environment.GetFolderPath(
                        Environment.SpecialFolder.LocalApplicationData), ResourceStrings.GetDecodedString(29309));
            }
        }

        /// <summary>
        /// Same rule as CustomThemeDirectory: a per-user path under local application data,
        /// recomputed on each read, that may not exist yet.
        /// </summary>
        private static string CustomColorSetDirectoryPath
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(
                        Environment.SpecialFolder.LocalApplicationData), ResourceStrings.GetDecodedString(29118));
            }
            
        }

        /// <summary>
        /// Fills Themes in three steps: the default theme, then the built-in folder, then the
        /// custom folder. The built-in flag is set between the second and third steps.
        /// </summary>
        private static void LoadBuiltInThemes ()
        {
            // The default theme goes in first so the built-in flag pass below covers it as well.
            Themes.Add(Theme.DefaultTheme);

            // Built-in themes are read from a subfolder of the directory that holds the entry
            // executable, found through the entry assembly's Location.
            var builtInThemesDirectoryPath =
                Path.Combine(
                    Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), ResourceStrings.GetDecodedString(29338));

            // After this call, Themes holds the default theme and every built-in file that loaded,
            // all of which the next step flags IsBuiltIn.
            LoadThemes(builtInThemesDirectoryPath);

            // Change the built-in property for themes which loaded as builtin.
            Themes.ForEach(e => e.IsBuiltIn = true);

            // Custom themes are loaded after the flag pass, so that pass does not touch them. A
            // custom file whose Id matches a built-in theme is still appended, because LoadThemes
            // does not compare Ids.
            LoadThemes(CustomThemeDirectory);
        }

        /// <summary>
        /// Public, so another folder can be loaded into the same Themes list. Each matching file
        /// becomes one Theme appended at the end, in the order Directory.GetFiles returns the
        /// files.
        /// </summary>
        public static void LoadThemes(string directory)
        {
            // A missing folder is not an error; the method just returns and Themes is left
            // unchanged.
            if (!Directory.Exists(directory)) return;

            // Directory.GetFiles with a search pattern from ResourceStrings looks only at the top
            // level of the folder, not at subfolders.
            string[] themeFiles = Directory.GetFiles(directory, ResourceStrings.GetDecodedString(29061));

            foreach (string themeFile in themeFiles)
            {
                // Each Add raises CollectionChanged, which clears the cached Id list. If
                // Theme.Load throws, the themes already added stay and the remaining files are not
                // read.
                Themes.Add(Theme.Load(themeFile));
            }
        }
        #endregion

        #region Themes


        /// <summary>
        /// Created once by the static constructor. The private setter keeps callers from replacing
        /// the list, so the CollectionChanged handler hooked on it stays attached while callers add
        /// and remove items.
        /// </summary>
        public static ObservableCollection<Theme> Themes { get; private set; }

        /// <summary>
        /// Tells whether a theme with the same Id, ignoring case, is loaded. Ids are lowercased
        /// once into _localThemeIds and reused until Themes changes. Example: loaded Ids Ocean and
        /// Dark cache as ocean and dark, so a theme with Id DARK returns true and one with Id
        /// Forest returns false.
        /// </summary>
        public static bool IsLocal(Theme theme)
        {
            // The cache is rebuilt only after the CollectionChanged handler has set it to null.
            // ToLowerInvariant throws if any loaded theme has a null Id.
            if (_localThemeIds == null)
                _localThemeIds = Themes.Select(e => e.Id.ToLowerInvariant()).ToArray();

            return _localThemeIds.Contains(theme.Id.ToLowerInvariant());
        }

        /// <summary>
        /// Checks the Id list kept in Settings.Shared, not Themes, so a stored favorite counts even
        /// when its theme is not loaded. The match ignores case under invariant culture rules.
        /// </summary>
        public static bool IsFavorite(Theme theme)
        {
            return Settings.Shared.FavoriteThemeIds.Any(id => string.Equals(id, theme.Id,StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// A theme that is not yet local is saved and added first, and only then is its Id recorded
        /// as a favorite. If AddAndSaveNewTheme throws, for example on a blank name, the exception
        /// leaves this method before the favorites array changes.
        /// </summary>
        public static void Favorite (Theme theme)
        {
            // Returning early keeps the stored list free of a second entry for the same Id,
            // whatever its case.
            if (IsFavorite(theme))
                return;

            // If the theme is not local, save it.
            if (!IsLocal(theme))
            {
                // IsLocal is false here, so no loaded theme shares this Id and the duplicate check
                // inside AddAndSaveNewTheme passes. Only a blank name, or a failing save, can stop
                // the call.
                AddAndSaveNewTheme(theme);
            }

            // The stored array is copied into a list, extended, and assigned back through the
            // Settings setter as a new array rather than edited in place.
            var favorites = Settings.Shared.FavoriteThemeIds.ToList();
            favorites.Add(theme.Id);

            Settings.Shared.FavoriteThemeIds = favorites.ToArray();
        }

        /// <summary>
        /// Undoes Favorite for the Id only. The theme stays loaded, and its file, if Favorite saved
        /// one, is kept.
        /// </summary>
        public static void UnFavorite (Theme theme)
        {
            if (!IsFavorite(theme))
                return;

            var favorites = Settings.Shared.FavoriteThemeIds.ToList();

            // FirstOrDefault finds the stored spelling of the Id, which may differ in case from
            // theme.Id. The IsFavorite check above guarantees a match, and only that first entry
            // is removed. Example: with stored Ids Dark and ocean, a theme with Id Ocean removes
            // ocean.
            favorites.Remove(
                favorites.FirstOrDefault(e => string.Equals(e, theme.Id, StringComparison.InvariantCultureIgnoreCase)));

            Settings.Shared.FavoriteThemeIds = favorites.ToArray();
        }

        /// <summary>
        /// Validates, writes the file, then adds the theme to Themes, in that order, so the theme
        /// enters the list only after Save returns. It throws ApplicationException for a null,
        /// empty or whitespace name, or when a loaded theme has the same Id ignoring case.
        /// </summary>
        public static void AddAndSaveNewTheme(Theme theme)
        {
            // The name is checked before anything touches the disk, so a rejected theme leaves no
            // file and no folder behind.
            if (string.IsNullOrWhiteSpace(theme.Name))
                throw new ApplicationException(ResourceStrings.GetDecodedString(29322));

            // Example: with a theme Dark loaded, a new theme with Id dark is rejected here, before
            // the folder is created or anything is written.
            if (Themes.Any(e => string.Equals(theme.Id, e.Id, StringComparison.InvariantCultureIgnoreCase)))
                throw new ApplicationException(ResourceStrings.GetDecodedString(29351));

            // The folder is created only when missing. CustomThemeDirectory is recomputed on each
            // read, so both reads yield the same path built from the current user's folder.
            if (!Directory.Exists(CustomThemeDirectory))
                Directory.CreateDirectory(CustomThemeDirectory);

            // The file name is the Id plus a suffix from ResourceStrings, so the Id must be valid
            // in a file name. SaveTheme and DeleteCustomTheme build the same path, and that shared
            // rule is how they find this file.
            theme.Save(Path.Combine(CustomThemeDirectory,
                                    theme.Id + ResourceStrings.GetDecodedString(29409)));

            // Adding raises CollectionChanged and clears the local Id cache, so IsLocal reports
            // this theme as local on its next call.
            Themes.Add(theme);
        }

        /// <summary>
        /// Gets the loaded theme with the Id, or null.
        /// </summary>
        public static Theme Get(string id)
        {
            // When several loaded themes share an Id up to case, the first in list order is
            // returned. This can happen because LoadThemes does not compare Ids.
            return Themes.FirstOrDefault(e => string.Equals(e.Id, id, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Puts the theme in the loaded themes, in place of a loaded theme with the same Id.
        /// </summary>
        public static void AddTheme(Theme theme)
        {
            // The lookup ignores case, so a theme whose Id differs from a loaded one only in case
            // replaces it.
            var loaded = Get(theme.Id);
            // When Get finds this very theme (compared with ==), nothing changes. The theme is not
            // removed and re-added, which would move it to the end and raise two change events.
            if (loaded == theme)
                return;
            // Removal comes first so the list never holds two themes with this Id. The new theme
            // is then appended at the end, not at the old position, and each change clears the
            // local Id cache.
            if (loaded != null)
                Themes.Remove(loaded);
            Themes.Add(theme);
        }

        /// <summary>
        /// Writes the theme to its file among the custom themes, over an earlier copy.
        /// </summary>
        public static void SaveTheme(Theme theme)
        {
            // Unlike AddAndSaveNewTheme, this checks neither the name nor the Id and does not
            // touch Themes. Putting the theme in the list is left to a separate call such as
            // AddTheme.
            if (!Directory.Exists(CustomThemeDirectory))
                Directory.CreateDirectory(CustomThemeDirectory);

            // Same path rule as AddAndSaveNewTheme: the custom folder, then the Id, then the
            // suffix from ResourceStrings.
            theme.Save(Path.Combine(CustomThemeDirectory, theme.Id + ResourceStrings.GetDecodedString(29409)));
        }

        /// <summary>
        /// Removes a theme in four steps: its file in the custom folder, its entry in Themes, its
        /// favorite mark and, if it is the custom default, that setting. Any exception is logged at
        /// Info severity and not rethrown, and the steps after the failing one are skipped.
        /// </summary>
        public static void DeleteCustomTheme(Theme theme)
        {
            try
            {
                // Only a file named after the Id is looked for. A missing file is not an error, so
                // a theme with no file here is still removed from memory and settings.
                var themePath = Path.Combine(CustomThemeDirectory, theme.Id + ResourceStrings.GetDecodedString(29409));

                if (File.Exists(themePath))
                    File.Delete(themePath);

                // Remove finds the theme by the default equality of Theme and returns false when
                // it is not listed. Any removal clears the local Id cache.
                Themes.Remove(theme);

                // UnFavorite returns at once when the Id is not a favorite, so this step changes
                // nothing for themes that were never marked.
                UnFavorite(theme);

                // The saved default is cleared only when it names this theme, ignoring case, so
                // the setting does not keep the Id of a removed theme.
                if (string.Equals(Settings.Shared.CustomDefaultThemeId, theme.Id, StringComparison.InvariantCultureIgnoreCase))
                    Settings.Shared.CustomDefaultThemeId = null;
            }
            catch (Exception ex)
            {
                // The exception goes to the shared logger with a fixed message from
                // ResourceStrings. The caller gets no sign that the deletion stopped partway.
                Logger.Shared.Log(LogSeverity.Info, ResourceStrings.GetDecodedString(29422), ex);
            }
        }


        /// <summary>
        /// Lowercased Ids of all loaded themes, built on demand by IsLocal. Null means stale: the
        /// Themes CollectionChanged handler sets it to null after any add, remove or replace.
        /// </summary>
        private static string[] _localThemeIds;
        #endregion

        #region Color Sets


        /// <summary>
        /// Entry point for color sets, called by Initialize. It follows the same two-folder scheme
        /// as themes, but no default set is added first. Sets from the folder beside the entry
        /// executable are read and flagged IsBuiltInSet before the per-user folder is read.
        /// </summary>
        public static void LoadColorSets()
        {
            // Find the built-in directory.
            var builtInColorSetDirectoryPath = Path.Combine(
                    Path.GetDirectoryName(
                        Assembly.GetEntryAssembly().Location), ResourceStrings.GetDecodedString(29107));

            // After this call, ColorSets holds only the built-in files, and the flag pass that
            // follows marks every one of them.
            LoadColorSets(builtInColorSetDirectoryPath);

            // Change the built-in property for color sets which loaded as builtin.
            ColorSets.ForEach(e => e.IsBuiltInSet = true);

            // Find the custom directory.
            LoadColorSets(CustomColorSetDirectoryPath);
        }

        /// <summary>
        /// Overload taking a folder path. A missing folder is skipped; otherwise ColorSet.Load runs
        /// on each top-level file that matches the pattern from ResourceStrings. An exception from
        /// ColorSet.Load stops the loop and propagates to the caller.
        /// </summary>
        static void LoadColorSets(string directory)
        {
            // Returning here leaves ColorSets as it was, so a user without custom color sets gets
            // only the built-in ones.
            if (!Directory.Exists(directory)) return;

            string[] colorSetFiles = Directory.GetFiles(directory, ResourceStrings.GetDecodedString(29138));

            foreach (string colorSetFile in colorSetFiles)
            {
                // Each Add clears _localColorSetIds through the CollectionChanged handler
                // installed in the static constructor.
                ColorSets.Add(ColorSet.Load(colorSetFile));
            }
        }

        /// <summary>
        /// Shared check for color and font sets. The runtime type of the argument picks which
        /// collection and which cache are consulted; each cache holds lowercased Ids and is built
        /// on first use after a change. Example: a FontSet with Id Serif is looked up among
        /// FontSets only, even when a ColorSet with that Id is loaded.
        /// </summary>
        public static bool IsLocalSet(IColorSetFontSet set)
        {
            var sx1 = set as ColorSet;
            if (sx1 != null)
            {
                if (_localColorSetIds == null)
                    _localColorSetIds = ColorSets.Select(e => e.Id.ToLowerInvariant()).ToArray();

                // set.Id is read through the interface and lowercased to match the cached form.
                // Example: Pastel becomes pastel.
                return _localColorSetIds.Contains(set.Id.ToLowerInvariant());
            }

            if (set is FontSet)
            {
                if (_localFontSetIds == null)
                    _localFontSetIds = FontSets.Select(e => e.Id.ToLowerInvariant()).ToArray();

                return _localFontSetIds.Contains(set.Id.ToLowerInvariant());
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the set of all loaded color sets.
        /// </summary>
        public static ObservableCollection<ColorSet> ColorSets { get; private set; }

        /// <summary>
        /// Rejects an Id that is already loaded, ignoring case, with ApplicationException; unlike
        /// themes, there is no name check. The folder is created if needed and the set is saved as
        /// its Id plus a suffix from ResourceStrings. Only then is it added to ColorSets, which
        /// clears the color set Id cache.
        /// </summary>
        public static void AddAndSaveNewColorSet(ColorSet colorSet)
        {
            if (ColorSets.Any(e => string.Equals(colorSet.Id, e.Id, StringComparison.InvariantCultureIgnoreCase)))
                throw new ApplicationException(ResourceStrings.GetDecodedString(29151));

            if (!Directory.Exists(CustomColorSetDirectoryPath))
                Directory.CreateDirectory(CustomColorSetDirectoryPath);

            // The suffix key here is the one DeleteCustomColorSet uses, so the two methods agree
            // on the file name for a given Id.
            colorSet.Save(Path.Combine(CustomColorSetDirectoryPath,
                                       colorSet.Id + ResourceStrings.GetDecodedString(28673)));

            // The set is added only after Save returns, so a failing save leaves ColorSets
            // unchanged.
            ColorSets.Add(colorSet);
        }

        /// <summary>
        /// Deletes the file named after the Id if it exists, then removes the set from ColorSets.
        /// Unlike DeleteCustomTheme, it changes no settings.
        /// </summary>
        public static void DeleteCustomColorSet(ColorSet set)
        {
            try
            {
                // The path is built from the custom color set folder only, so a built-in set has
                // no file here and is just removed from memory.
                var setPath = Path.Combine(CustomColorSetDirectoryPath, set.Id + ResourceStrings.GetDecodedString(28673));

                if (File.Exists(setPath))
                    File.Delete(setPath);

                // Removal raises CollectionChanged, which sets _localColorSetIds to null.
                ColorSets.Remove(set);
            }
            catch (Exception ex)
            {
                // Any failure in the two steps above is logged at Info severity and not rethrown.
                // A failed File.Delete also skips the removal from ColorSets.
                Logger.Shared.Log(LogSeverity.Info, ResourceStrings.GetDecodedString(28685), ex);
            }
        }

        /// <summary>
        /// Lowercased Ids of loaded color sets, read and rebuilt by the ColorSet branch of
        /// IsLocalSet. The ColorSets CollectionChanged handler sets it to null on every change.
        /// </summary>
        private static string[] _localColorSetIds;
        #endregion

        #region Font Sets


        /// <summary>
        /// Follows the order of LoadBuiltInThemes. The default font set goes in first so the
        /// built-in flag pass covers it, then come the folder beside the executable and last the
        /// per-user folder, whose sets that pass does not touch.
        /// </summary>
        public static void LoadFontSets()
        {
            // Add default font set
            FontSets.Add(FontSet.DefaultFontSet);
            // Find the built-in directory.
            var builtInFontSetDirectoryPath = Path.Combine(
                    Path.GetDirectoryName(
                        Assembly.GetEntryAssembly().Location), ResourceStrings.GetDecodedString(28716));

            // Files that match the font set pattern from ResourceStrings are appended after the
            // default set, in the order the file system lists them.
            LoadFontSets(builtInFontSetDirectoryPath);

            // Change the built-in property for font sets which loaded as builtin.
            FontSets.ForEach(e => e.IsBuiltInSet = true);

            // Find the custom directory.
            LoadFontSets(CustomFontSetDirectoryPath);
        }
        
        /// <summary>
        /// A per-user path under local application data, recomputed on every read.
        /// AddAndSaveNewFontSet creates it when it is missing.
        /// </summary>
        private static string CustomFontSetDirectoryPath
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(
                        Environment.SpecialFolder.LocalApplicationData), ResourceStrings.GetDecodedString(28839));
            }
        }

        /// <summary>
        /// Same shape as the color set loader: a missing folder is skipped, only top-level files
        /// that match the pattern are read, and a failing FontSet.Load stops the loop.
        /// </summary>
        static void LoadFontSets(string directory)
        {
            if (!Directory.Exists(directory)) return;

            // The pattern key differs from the color set one, so the two kinds of files can share
            // a folder without being mixed up by these loaders.
            string[] fontSetFiles = Directory.GetFiles(directory, ResourceStrings.GetDecodedString(28890));

            foreach (string fontSetFile in fontSetFiles)
            {
                // Each Add clears _localFontSetIds through the handler installed in the static
                // constructor.
                FontSets.Add(FontSet.Load(fontSetFile));
            }
        }

        /// <summary>
        /// Gets the set of all loaded font sets.
        /// </summary>
        public static ObservableCollection<FontSet> FontSets { get; private set; }


        /// <summary>
        /// Same rules as AddAndSaveNewColorSet: an Id already in FontSets, ignoring case, throws
        /// ApplicationException. Otherwise the folder is created if missing, the set is saved, and
        /// it is added only after Save returns.
        /// </summary>
        public static void AddAndSaveNewFontSet(FontSet fontSet)
        {
            if (FontSets.Any(e => string.Equals(fontSet.Id, e.Id, StringComparison.InvariantCultureIgnoreCase)))
                throw new ApplicationException(ResourceStrings.GetDecodedString(28762));

            if (!Directory.Exists(CustomFontSetDirectoryPath))
                Directory.CreateDirectory(CustomFontSetDirectoryPath);

            // The file name is the Id plus the font set suffix, the same one DeleteCustomFontSet
            // looks for.
            fontSet.Save(Path.Combine(CustomFontSetDirectoryPath,
                                       fontSet.Id + ResourceStrings.GetDecodedString(28830)));
            FontSets.Add(fontSet);
        }

        /// <summary>
        /// Deletes the custom file named after the Id if present, then removes the set from
        /// FontSets. Any exception is logged at Info and swallowed, and the removal is skipped when
        /// File.Delete fails.
        /// </summary>
        public static void DeleteCustomFontSet(FontSet set)
        {
            try
            {
                var setPath = Path.Combine(CustomFontSetDirectoryPath, set.Id + ResourceStrings.GetDecodedString(28830));

                if (File.Exists(setPath))
                    File.Delete(setPath);

                FontSets.Remove(set);
            }
            catch (Exception ex)
            {
                // The log call uses its own message key from ResourceStrings, distinct from the
                // theme and color set messages.
                Logger.Shared.Log(LogSeverity.Info, ResourceStrings.GetDecodedString(28805), ex);
            }
        }

        /// <summary>
        /// Lowercased Ids of loaded font sets, used by the FontSet branch of IsLocalSet. The
        /// FontSets CollectionChanged handler sets it to null on every change.
        /// </summary>
        private static string[] _localFontSetIds;
        #endregion

        #region Application Styles



        /// <summary>
        /// Each style list assigned in the static constructor is filled there once. The private
        /// setter stops callers from replacing a list, but its contents can still be changed.
        /// </summary>
        public static ObservableCollection<IApplicationStyle> BasicLayoutStyles { get; private set; }
        /// <summary>
        /// Holds eight entries: four RepelDistance steps followed by four ChildrenOffset steps.
        /// </summary>
        public static ObservableCollection<IApplicationStyle> LayoutSpacingStyles { get; private set; }

        /// <summary>
        /// Three entries: inherited coloring, plain rainbow and alternating rainbow.
        /// </summary>
        public static ObservableCollection<IApplicationStyle> BasicColoringModeStyles { get; private set; }

        /// <summary>
        /// Six rainbow variants: three saturations without alternation, then the same three with
        /// alternation.
        /// </summary>
        public static ObservableCollection<IApplicationStyle> ColoringModeStyles { get; private set; }

        /// <summary>
        /// Three ArrayMode styles with two, three and four colors, each previewed with the current
        /// color set.
        /// </summary>
        public static ObservableCollection<IApplicationStyle> ColoringArrayStyles { get; private set; }

        public static ObservableCollection<IApplicationStyle> BasicShapeStyles { get; private set; }
        public static ObservableCollection<IApplicationStyle> ShapeStyles { get; private set; }
        public static ObservableCollection<IApplicationStyle> OtherShapeStyles { get; private set; }

        /// <summary>
        /// Five entries, each setting one ChildrenConnectionStyle value.
        /// </summary>
        public static ObservableCollection<IApplicationStyle> ConnectionStyles { get; private set; }

        /// <summary>
        /// Fifteen entries in runs of three per boundary shape.
        /// </summary>
        public static ObservableCollection<IApplicationStyle> BoundaryStyles { get; private set; }

        /// <summary>
        /// Forty-two entries in six groups of seven.
        /// </summary>
        public static ObservableCollection<IApplicationStyle> TopicStyles { get; private set; }
        /// <summary>
        /// Six shadow entries for nodes that pass CanRoot.
        /// </summary>
        public static ObservableCollection<IApplicationStyle> ShadowStyles { get; private set; }
        /// <summary>
        /// Six reflection entries for nodes that pass CanMainSubBoundaryWithoutEllipse.
        /// </summary>
        public static ObservableCollection<IApplicationStyle> ReflectionStyles { get; private set; }

        #endregion

        #region Topic styles helper functions.

        // The model tells the central topic (level 0), main topics (level 1) and sub-topics (below)
        // by the level of a topic of the default type.
        static bool CanRoot (TopicNode node)
        {
            // Accepts a default-type topic at any level, including the central topic, and accepts
            // floating topics and boundaries. Example: the level 0 central topic and a level 3
            // subtopic both pass.
            return node.IsDefaultTopicType || node.TopicNodeType.IsEqualToAny(TopicNodeType.FloatingTopic, TopicNodeType.Boundary);
        }

        static bool CanFloatingMainSub(TopicNode node)
        {
            // Same as CanRoot except that a default-type topic must have Level above 0. The
            // central topic is refused, while main topics, subtopics, floating topics and
            // boundaries pass.
            return (node.IsDefaultTopicType && node.Level > 0) || node.TopicNodeType.IsEqualToAny(TopicNodeType.FloatingTopic, TopicNodeType.Boundary);
        }

        static bool CanMainSubBoundary(TopicNode node)
        {
            // Narrower still: among default-type topics only Level 1 passes. Example: a main topic
            // passes and a level 2 subtopic does not, while floating topics and boundaries pass at
            // any level.
            return (node.IsDefaultTopicType && node.Level == 1) || node.TopicNodeType.IsEqualToAny(TopicNodeType.FloatingTopic, TopicNodeType.Boundary);
        }

        static bool CanMainSubBoundaryWithoutEllipse(TopicNode node)
        {
            // Builds on CanFloatingMainSub and also refuses a node whose current shape is Oval;
            // the reflection styles use it. The && stops early, so the shape is read only when the
            // first check passes.
            return CanFloatingMainSub(node) && node.View.TopicNodeStyle.ShapeStyle.ShapeType != ShapeType.Oval;
        }

        #endregion

        #region Layout Styles

        /// <summary>
        /// Adds two basic layout styles, limited by CanRoot and each with its own preview. Then it
        /// adds eight spacing styles with no checker and no preview: RepelDistance 5, 10, 30, 60,
        /// followed by ChildrenOffset 10, 20, 40, 80.
        /// </summary>
        static void InitializeLayoutStyles()
        {
            // The automatic style sets the mode and keeps the current angle only when it is a
            // right angle.
            BasicLayoutStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(28870)),
                CanRoot,
                e =>
                {
                    // t and the longer path on the following lines both read LayoutStyle from the
                    // same TopicNodeStyle.
                    var t = e.View.TopicNodeStyle.LayoutStyle;

                    t.LayoutMode = LayoutMode.Automatic;

                    // IsEqualToAny compares the angle exactly with 0, 90, 180 and 270. Any other
                    // value, for example 45 or 89.9, is reset to 0, while 180 is kept.
                    if (!e.View.TopicNodeStyle.LayoutStyle.LayoutAngle.IsEqualToAny(0.0, 90.0, 180.0, 270.0))
                    {
                        e.View.TopicNodeStyle.LayoutStyle.LayoutAngle = 0;
                    }
                },
                () => PreviewMapHelper.CreatePreviewMap(1, 6, 8)));

            // The horizontal style always sets both mode and angle, so it ignores whatever angle
            // the node had.
            BasicLayoutStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(28873)),
                CanRoot,
                e =>
                {
                    // Unlike the automatic style, which keeps right angles, this resets the angle
                    // to 0 even when it was 90.
                    e.View.TopicNodeStyle.LayoutStyle.LayoutMode = LayoutMode.Horizontal;
                    e.View.TopicNodeStyle.LayoutStyle.LayoutAngle = 0;
                },
                () =>
                {
                    // The preview map marks every subtopic from the sixth on as
                    // IsInSecondLayoutGroup, so the preview holds topics in both layout groups.
                    var map = PreviewMapHelper.CreatePreviewMap(1, 10, 8);

                    // The sub topics after the first five go to the second layout group.
                    map.RootTopic.SubTopics.Skip(5).ForEach(subTopic => subTopic.View.IsInSecondLayoutGroup = true);

                    return map;
                }));

            // Repel distance.
            LayoutSpacingStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(28912), ResourceStrings.GetDecodedString(28922)),
                e => e.View.TopicNodeStyle.LayoutStyle.RepelDistance = 5));

            // Spacing labels come from the two-argument Localize. The second key is the same for
            // all eight spacing styles, and the first key here is also used by the offset 20 style
            // and by two corner-amount shape styles.
            LayoutSpacingStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(28901), ResourceStrings.GetDecodedString(28922)),
                e => e.View.TopicNodeStyle.LayoutStyle.RepelDistance = 10));

            LayoutSpacingStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(28908), ResourceStrings.GetDecodedString(28922)),
                e => e.View.TopicNodeStyle.LayoutStyle.RepelDistance = 30));

            // 60 is the largest repel step; the steps run 5, 10, 30, 60.
            LayoutSpacingStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29457), ResourceStrings.GetDecodedString(28922)),
                e => e.View.TopicNodeStyle.LayoutStyle.RepelDistance = 60));

            // Offset
            LayoutSpacingStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29467), ResourceStrings.GetDecodedString(28922)),
                e => e.View.TopicNodeStyle.LayoutStyle.ChildrenOffset = 10));

            // The offset steps double each time: 10, 20, 40, 80.
            LayoutSpacingStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(28901), ResourceStrings.GetDecodedString(28922)),
                e => e.View.TopicNodeStyle.LayoutStyle.ChildrenOffset = 20));

            LayoutSpacingStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29468), ResourceStrings.GetDecodedString(28922)),
                e => e.View.TopicNodeStyle.LayoutStyle.ChildrenOffset = 40));

            // 80 is the largest children offset offered.
            LayoutSpacingStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29440), ResourceStrings.GetDecodedString(28922)),
                e => e.View.TopicNodeStyle.LayoutStyle.ChildrenOffset = 80));
        }
        #endregion

        #region Coloring Mode Styles

        /// <summary>
        /// Adds three basic modes, six rainbow variants and three color-array styles. None has an
        /// applicability check, and all twelve share one preview factory.
        /// </summary>
        static void InitializeColorModeStyles()
        {
            // Captured by the lambda below, so it is read each time a preview is built. It stays 8
            // because nothing later assigns it.
            var previewOffset = 8;
            // Each call builds a fresh Map, so previews of different styles never share topics.
            Func<Map> previewCommand = () => PreviewMapHelper.CreatePreviewMap(1, previewOffset, 8);

            // Sets only ColoringMode, so rainbow and array settings already on the node stay as
            // they were.
            BasicColoringModeStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29448)),
                e => e.View.TopicNodeStyle.ColoringModeStyle.ColoringMode = ColoringMode.Inherited,
                previewCommand
                ));

            // Both basic rainbow styles set RainbowAlternating explicitly, so applying one after
            // the other switches the flag.
            BasicColoringModeStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29490)),
                e =>
                {
                    e.View.TopicNodeStyle.ColoringModeStyle.ColoringMode = ColoringMode.Rainbow;
                    e.View.TopicNodeStyle.ColoringModeStyle.RainbowAlternating = false;
                },
                previewCommand
                ));

            // Same mode as the entry above, with alternation turned on.
            BasicColoringModeStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29498)),
                e =>
                {
                    e.View.TopicNodeStyle.ColoringModeStyle.ColoringMode = ColoringMode.Rainbow;
                    e.View.TopicNodeStyle.ColoringModeStyle.RainbowAlternating = true;
                },
                previewCommand
                ));

            // The six entries form a two-by-three grid: RainbowAlternating false or true, each
            // with RainbowSaturation 1, 0.7 and 0.3. Each name joins the localized rainbow label
            // with an unlocalized suffix key; the same six suffix keys, in the same order, name
            // the shadow and reflection variants.
            ColoringModeStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29490)) + ResourceStrings.GetDecodedString(29486),
                e =>
                {
                    var preferenceStyle = e.View.TopicNodeStyle.ColoringModeStyle;
                    var coloringMode = ColoringMode.Rainbow ;
                    preferenceStyle.ColoringMode = coloringMode;

                    e.View.TopicNodeStyle.ColoringModeStyle.RainbowAlternating = false;

                    // Saturation 1 is the first step; the next two entries use 0.7 and 0.3.
                    e.View.TopicNodeStyle.ColoringModeStyle.RainbowSaturation = 1;
                },
                previewCommand
            ));

            ColoringModeStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29490)) + ResourceStrings.GetDecodedString(29485),
                e =>
                {
                    var preferenceStyle = e.View.TopicNodeStyle.ColoringModeStyle;
                    var coloringMode = ColoringMode.Rainbow;
                    preferenceStyle.ColoringMode = coloringMode;

                    e.View.TopicNodeStyle.ColoringModeStyle.RainbowAlternating = false;

                    // Middle saturation step of the non-alternating half.
                    e.View.TopicNodeStyle.ColoringModeStyle.RainbowSaturation = 0.7;
                },
                previewCommand
            ));

            ColoringModeStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29490)) + ResourceStrings.GetDecodedString(29520),
                e =>
                {
                    var preferenceStyle = e.View.TopicNodeStyle.ColoringModeStyle;
                    var coloringMode = ColoringMode.Rainbow;
                    preferenceStyle.ColoringMode = coloringMode;

                    e.View.TopicNodeStyle.ColoringModeStyle.RainbowAlternating = false;

                    e.View.TopicNodeStyle.ColoringModeStyle.RainbowSaturation = 0.3;
                },
                previewCommand
            ));

            // Alternating
            ColoringModeStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29490)) + ResourceStrings.GetDecodedString(29527),
                e =>
                {
                    // The alternating half repeats the saturation steps 1, 0.7 and 0.3 with
                    // RainbowAlternating true.
                    var preferenceStyle = e.View.TopicNodeStyle.ColoringModeStyle;
                    var coloringMode = ColoringMode.Rainbow;
                    preferenceStyle.ColoringMode = coloringMode;

                    e.View.TopicNodeStyle.ColoringModeStyle.RainbowAlternating = true;

                    e.View.TopicNodeStyle.ColoringModeStyle.RainbowSaturation = 1;
                },
                previewCommand
            ));

            ColoringModeStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29490)) + ResourceStrings.GetDecodedString(29530),
                e =>
                {
                    var preferenceStyle = e.View.TopicNodeStyle.ColoringModeStyle;
                    var coloringMode = ColoringMode.Rainbow;
                    preferenceStyle.ColoringMode = coloringMode;

                    e.View.TopicNodeStyle.ColoringModeStyle.RainbowAlternating = true;

                    e.View.TopicNodeStyle.ColoringModeStyle.RainbowSaturation = 0.7;
                },
                previewCommand
            ));

            ColoringModeStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29490)) + ResourceStrings.GetDecodedString(29529),
                e =>
                {
                    var preferenceStyle = e.View.TopicNodeStyle.ColoringModeStyle;
                    var coloringMode = ColoringMode.Rainbow;
                    preferenceStyle.ColoringMode = coloringMode;

                    e.View.TopicNodeStyle.ColoringModeStyle.RainbowAlternating = true;

                    e.View.TopicNodeStyle.ColoringModeStyle.RainbowSaturation = 0.3;
                },
                previewCommand
            ));


            #region Color Arrays

            {
                // Each array style switches to ArrayMode and replaces ColorArray with a fixed list
                // of two, three or four colors. UseCurrentColorSetForPreview is set after
                // construction.
                var style = new GenericApplicationStyle<TopicNode>(
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29532)) + ResourceStrings.GetDecodedString(29486),
                    e =>
                        {
                            e.View.TopicNodeStyle.ColoringModeStyle.ColoringMode =
                                ColoringMode.ArrayMode;

                            // A new array is made each time the action runs, so nodes styled by it
                            // never share one array instance.
                            e.View.TopicNodeStyle.ColoringModeStyle.ColorArray = new[]
                                                                                      {
                                                                                          new NMColor(ResourceStrings.GetDecodedString(29536)),
                                                                                          new NMColor(ResourceStrings.GetDecodedString(29957))
                                                                                      };
                        },
                    previewCommand);

                // This is a property, not a constructor argument, so it is set before the style is
                // added. The rainbow and inherited styles above do not set it.
                style.UseCurrentColorSetForPreview = true;
                ColoringArrayStyles.Add(style);
            }

            {
                var style = new GenericApplicationStyle<TopicNode>(
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29532)) + ResourceStrings.GetDecodedString(29485),
                    e =>
                        {
                            e.View.TopicNodeStyle.ColoringModeStyle.ColoringMode =
                                ColoringMode.ArrayMode;

                            // Three colors, built from three NMColor strings in ResourceStrings.
                            e.View.TopicNodeStyle.ColoringModeStyle.ColorArray = new[]
                                                                                      {
                                                                                          new NMColor(ResourceStrings.GetDecodedString(29966)),
                                                                                          new NMColor(ResourceStrings.GetDecodedString(30003)),
                                                                                          new NMColor(ResourceStrings.GetDecodedString(30004))
                                                                                      };
                        },
                    previewCommand);

                style.UseCurrentColorSetForPreview = true;
                ColoringArrayStyles.Add(style);
            }

            {
                var style = new GenericApplicationStyle<TopicNode>(
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29532)) + ResourceStrings.GetDecodedString(29520),
                    e =>
                        {
                            e.View.TopicNodeStyle.ColoringModeStyle.ColoringMode =
                                ColoringMode.ArrayMode;

                            // Four colors. The first and third reuse the two entries of the
                            // two-color style.
                            e.View.TopicNodeStyle.ColoringModeStyle.ColorArray = new[]
                                                                                      {
                                                                                          new NMColor(ResourceStrings.GetDecodedString(29536)),
                                                                                          new NMColor(ResourceStrings.GetDecodedString(30009)),
                                                                                          new NMColor(ResourceStrings.GetDecodedString(29957)),
                                                                                          new NMColor(ResourceStrings.GetDecodedString(29986))
                                                                                      };
                        },
                    previewCommand);

                style.UseCurrentColorSetForPreview = true;
                ColoringArrayStyles.Add(style);
            }

            #endregion
        }
        #endregion

        #region Effect Styles

        /// <summary>
        /// Preview factory for the reflection styles. The root topic of CreatePreviewMap(0) gets a
        /// simple gradient fill at angle 0, and a new map and fill object are made on every call.
        /// </summary>
        static Map GetReflectableMap()
        {
            var previewMap = PreviewMapHelper.CreatePreviewMap(0);

            previewMap.RootTopic.View.TopicNodeStyle.FillStyle.FillMode = FillMode.SimpleGradient;
            // Start and end are built from the same ResourceStrings color entry, so both gradient
            // stops hold the same color value.
            previewMap.RootTopic.View.TopicNodeStyle.FillStyle.SimpleGradientFill = new SimpleGradientFill
                {
                    Angle = 0,
                    StartColor = new NMColor(ResourceStrings.GetDecodedString(29536)),
                    EndColor = new NMColor(ResourceStrings.GetDecodedString(29536))
                };

            return previewMap;
        }

        /// <summary>
        /// Adds six shadow styles for nodes that pass CanRoot and six reflection styles for nodes
        /// that pass CanMainSubBoundaryWithoutEllipse. Every entry turns its draw flag on and
        /// writes every numeric field it uses, so applying one replaces the earlier shadow or
        /// reflection values. All twelve share one trailing label.
        /// </summary>
        static void InitializeEffectStyles()
        {
            // Topic Shadow
            ShadowStyles.Add(new GenericApplicationStyle<TopicNode>(
                                 LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29512)) + ResourceStrings.GetDecodedString(29486),
                                 CanRoot,
                                 e =>
                                     {
                                         // The six shadows are radius 4 at offsets (4,4), (-4,4),
                                         // (-4,-4), then radius 8 at (4,4), (-4,4), (0,0).
                                         var shadow = e.View.TopicNodeStyle.EffectStyle.Shadow;
                                         shadow.DrawShadow = true;
                                         shadow.Radius = 4;
                                         shadow.XOffset = 4;
                                         shadow.YOffset = 4;
                                     },
                                 () => PreviewMapHelper.CreatePreviewMap(0),
                                 LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29555))));

            ShadowStyles.Add(new GenericApplicationStyle<TopicNode>(
                                 LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29512)) + ResourceStrings.GetDecodedString(29485),
                                 CanRoot,
                                 e =>
                                     {
                                         var shadow = e.View.TopicNodeStyle.EffectStyle.Shadow;
                                         shadow.DrawShadow = true;
                                         shadow.Radius = 4;
                                         shadow.XOffset = -4;
                                         shadow.YOffset = 4;
                                     },
                                 () => PreviewMapHelper.CreatePreviewMap(0),
                                 LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29555))));

            ShadowStyles.Add(new GenericApplicationStyle<TopicNode>(
                                 LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29512)) + ResourceStrings.GetDecodedString(29520),
                                 CanRoot,
                                 e =>
                                     {
                                         var shadow = e.View.TopicNodeStyle.EffectStyle.Shadow;
                                         shadow.DrawShadow = true;
                                         shadow.Radius = 4;
                                         shadow.XOffset = -4;
                                         shadow.YOffset = -4;
                                     },
                                 () => PreviewMapHelper.CreatePreviewMap(0),
                                 LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29555))));

            ShadowStyles.Add(new GenericApplicationStyle<TopicNode>(
                                 LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29512)) + ResourceStrings.GetDecodedString(29527),
                                 CanRoot,
                                 e =>
                                     {
                                         var shadow = e.View.TopicNodeStyle.EffectStyle.Shadow;
                                         shadow.DrawShadow = true;
                                         shadow.Radius = 8;
                                         shadow.XOffset = 4;
                                         shadow.YOffset = 4;
                                     },
                                 () => PreviewMapHelper.CreatePreviewMap(0),
                                 LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29555))));

            ShadowStyles.Add(new GenericApplicationStyle<TopicNode>(
                                 LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29512)) + ResourceStrings.GetDecodedString(29530),
                                 CanRoot,
                                 e =>
                                     {
                                         var shadow = e.View.TopicNodeStyle.EffectStyle.Shadow;
                                         shadow.DrawShadow = true;
                                         shadow.Radius = 8;
                                         shadow.XOffset = -4;
                                         shadow.YOffset = 4;
                                     },
                                 () => PreviewMapHelper.CreatePreviewMap(0),
                                 LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29555))));

            ShadowStyles.Add(new GenericApplicationStyle<TopicNode>(
                                 LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29512)) + ResourceStrings.GetDecodedString(29529),
                                 CanRoot,
                                 e =>
                                     {
                                         // The only shadow with no offset: radius 8 at (0, 0).
                                         var shadow = e.View.TopicNodeStyle.EffectStyle.Shadow;
                                         shadow.DrawShadow = true;
                                         shadow.Radius = 8;
                                         shadow.XOffset = 0;
                                         shadow.YOffset = 0;
                                     },
                                 () => PreviewMapHelper.CreatePreviewMap(0),
                                 LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29555))));

            // Topic Reflection
            ReflectionStyles.Add(new GenericApplicationStyle<TopicNode>(
                                     LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29557)) + ResourceStrings.GetDecodedString(29486),
                                     CanMainSubBoundaryWithoutEllipse,
                                     e =>
                                         {
                                             // Reflections are heights 0.8, 0.5, 0.3 at offset 2
                                             // with opacity 0.7, 0.8, 0.9, then the same heights
                                             // at offset 0 with opacity 0.5. In the first three,
                                             // opacity rises as height falls.
                                             var reflection = e.View.TopicNodeStyle.EffectStyle.Reflection;
                                             reflection.DrawReflection = true;
                                             reflection.Height = 0.8;
                                             reflection.Offset = 2;
                                             reflection.Opacity = 0.7;
                                         },
                                     () => GetReflectableMap(),
                                     LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29555))));

            ReflectionStyles.Add(new GenericApplicationStyle<TopicNode>(
                                     LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29557)) + ResourceStrings.GetDecodedString(29485),
                                     CanMainSubBoundaryWithoutEllipse,
                                     e =>
                                         {
                                             var reflection = e.View.TopicNodeStyle.EffectStyle.Reflection;
                                             reflection.DrawReflection = true;
                                             reflection.Height = 0.5;
                                             reflection.Offset = 2;
                                             reflection.Opacity = 0.8;
                                         },
                                     () => GetReflectableMap(),
                                     LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29555))));

            ReflectionStyles.Add(new GenericApplicationStyle<TopicNode>(
                                     LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29557)) + ResourceStrings.GetDecodedString(29520),
                                     CanMainSubBoundaryWithoutEllipse,
                                     e =>
                                         {
                                             var reflection = e.View.TopicNodeStyle.EffectStyle.Reflection;
                                             reflection.DrawReflection = true;
                                             reflection.Height = 0.3;
                                             reflection.Offset = 2;
                                             reflection.Opacity = 0.9;
                                         },
                                     () => GetReflectableMap(),
                                     LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29555))));

            ReflectionStyles.Add(new GenericApplicationStyle<TopicNode>(
                                     LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29557)) + ResourceStrings.GetDecodedString(29527),
                                     CanMainSubBoundaryWithoutEllipse,
                                     e =>
                                         {
                                             // From here on the offset is 0 and the opacity stays
                                             // 0.5; only the height changes.
                                             var reflection = e.View.TopicNodeStyle.EffectStyle.Reflection;
                                             reflection.DrawReflection = true;
                                             reflection.Height = 0.8;
                                             reflection.Offset = 0;
                                             reflection.Opacity = 0.5;
                                         },
                                     () => GetReflectableMap(),
                                     LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29555))));

            ReflectionStyles.Add(new GenericApplicationStyle<TopicNode>(
                                     LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29557)) + ResourceStrings.GetDecodedString(29530),
                                     CanMainSubBoundaryWithoutEllipse,
                                     e =>
                                         {
                                             var reflection = e.View.TopicNodeStyle.EffectStyle.Reflection;
                                             reflection.DrawReflection = true;
                                             reflection.Height = 0.5;
                                             reflection.Offset = 0;
                                             reflection.Opacity = 0.5;
                                         },
                                     () => GetReflectableMap(),
                                     LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29555))));

            ReflectionStyles.Add(new GenericApplicationStyle<TopicNode>(
                                     LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29557)) + ResourceStrings.GetDecodedString(29529),
                                     CanMainSubBoundaryWithoutEllipse,
                                     e =>
                                         {
                                             var reflection = e.View.TopicNodeStyle.EffectStyle.Reflection;
                                             reflection.DrawReflection = true;
                                             reflection.Height = 0.3;
                                             reflection.Offset = 0;
                                             reflection.Opacity = 0.5;
                                         },
                                     () => GetReflectableMap(),
                                     LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29555))));
        }
        #endregion

        #region Shape Styles

        /// <summary>
        /// Adds fifteen shape styles, each carrying a trailing label shared by the entries of its
        /// run. All but the last use CanFloatingMainSub, so they are never offered for the central
        /// topic. Each preview is a CreatePreviewMap call whose first argument is 0.
        /// </summary>
        static void InitializeShapeStyles()
        {
            // The plain shapes only call ChangeTopicNodeShapeType and set no CornerAmount
            // themselves.
            ShapeStyles.Add(
                new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29541)),
                    CanFloatingMainSub,
                    e => NMShapeCommandBindings.ChangeTopicNodeShapeType(e, ShapeType.RoundedRectangle),
                    () => PreviewMapHelper.CreatePreviewMap(0),
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29555))));

            ShapeStyles.Add(
                new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29550)),
                    CanFloatingMainSub,
                    e => NMShapeCommandBindings.ChangeTopicNodeShapeType(e, ShapeType.Rectangle),
                    () => PreviewMapHelper.CreatePreviewMap(0),
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29555))));

            ShapeStyles.Add(
                new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29588)),
                    CanFloatingMainSub,
                    e => NMShapeCommandBindings.ChangeTopicNodeShapeType(e, ShapeType.ChamferedRectangle),
                    () => PreviewMapHelper.CreatePreviewMap(0),
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29555))));

            // Corner entries change the shape first and set CornerAmount afterwards, so the amount
            // is the last write whatever the shape change does. The rounded steps are 5, 10 and
            // 15.
            ShapeStyles.Add(
                new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29593)),
                    CanFloatingMainSub,
                    e =>
                        {
                            NMShapeCommandBindings.ChangeTopicNodeShapeType(e, ShapeType.RoundedRectangle);
                            e.View.TopicNodeStyle.ShapeStyle.CornerAmount = 5;
                        },
                    () => PreviewMapHelper.CreatePreviewMap(0),
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29571))));

            ShapeStyles.Add(
                new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(28901)),
                    CanFloatingMainSub,
                    e =>
                        {
                            NMShapeCommandBindings.ChangeTopicNodeShapeType(e, ShapeType.RoundedRectangle);
                            e.View.TopicNodeStyle.ShapeStyle.CornerAmount = 10;
                        },
                    () => PreviewMapHelper.CreatePreviewMap(0),
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29571))));

            // The largest rounded step previews with arguments (0, 12, 8) instead of the plain (0)
            // call.
            ShapeStyles.Add(
                new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29617)),
                    CanFloatingMainSub,
                    e =>
                        {
                            NMShapeCommandBindings.ChangeTopicNodeShapeType(e, ShapeType.RoundedRectangle);
                            e.View.TopicNodeStyle.ShapeStyle.CornerAmount = 15;
                        },
                    () => PreviewMapHelper.CreatePreviewMap(0, 12, 8),
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29571))));

            // The chamfered run reuses the three step labels of the rounded run, with CornerAmount
            // 5, 10 and 15 and its own trailing label.
            ShapeStyles.Add(
                new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29593)),
                    CanFloatingMainSub,
                    e =>
                        {
                            NMShapeCommandBindings.ChangeTopicNodeShapeType(e, ShapeType.ChamferedRectangle);
                            e.View.TopicNodeStyle.ShapeStyle.CornerAmount = 5;
                        },
                    () => PreviewMapHelper.CreatePreviewMap(0),
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29627))));

            ShapeStyles.Add(
                new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(28901)),
                    CanFloatingMainSub,
                    e =>
                        {
                            NMShapeCommandBindings.ChangeTopicNodeShapeType(e, ShapeType.ChamferedRectangle);
                            e.View.TopicNodeStyle.ShapeStyle.CornerAmount = 10;
                        },
                    () => PreviewMapHelper.CreatePreviewMap(0),
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29627))));

            ShapeStyles.Add(
                new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29617)),
                    CanFloatingMainSub,
                    e =>
                        {
                            NMShapeCommandBindings.ChangeTopicNodeShapeType(e, ShapeType.ChamferedRectangle);
                            e.View.TopicNodeStyle.ShapeStyle.CornerAmount = 15;
                        },
                    () => PreviewMapHelper.CreatePreviewMap(0, 12, 8),
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29627))));

            // The parallelogram, angled, arrow and oval entries share one trailing label and set
            // no CornerAmount.
            ShapeStyles.Add(
                new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29615)),
                    CanFloatingMainSub,
                    e => NMShapeCommandBindings.ChangeTopicNodeShapeType(e, ShapeType.ParallelogramLeft),
                    () => PreviewMapHelper.CreatePreviewMap(0),
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29634))));

            ShapeStyles.Add(
                new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29637)),
                    CanFloatingMainSub,
                    e => NMShapeCommandBindings.ChangeTopicNodeShapeType(e, ShapeType.ParallelogramRight),
                    () => PreviewMapHelper.CreatePreviewMap(0),
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29634))));

            // The angled rectangle previews with (0, 3, 15), the same arguments as the oval.
            ShapeStyles.Add(
                new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29689)),
                    CanFloatingMainSub,
                    e => NMShapeCommandBindings.ChangeTopicNodeShapeType(e, ShapeType.AngledRectangle),
                    () => PreviewMapHelper.CreatePreviewMap(0, 3, 15),
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29634))));

            ShapeStyles.Add(
                new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29667)),
                    CanFloatingMainSub,
                    e => NMShapeCommandBindings.ChangeTopicNodeShapeType(e, ShapeType.ArrowLeft),
                    () => PreviewMapHelper.CreatePreviewMap(0),
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29634))));

            ShapeStyles.Add(
                new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29678)),
                    CanFloatingMainSub,
                    e => NMShapeCommandBindings.ChangeTopicNodeShapeType(e, ShapeType.ArrowRight),
                    () => PreviewMapHelper.CreatePreviewMap(0),
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29634))));

            // The oval is the only entry limited by CanMainSubBoundary, so only main topics,
            // floating topics and boundaries are offered it. Its name comes from ResourceStrings
            // without Localize. Once a node is oval, CanMainSubBoundaryWithoutEllipse stops
            // offering it reflections.
            ShapeStyles.Add(
                new GenericApplicationStyle<TopicNode>(ResourceStrings.GetDecodedString(29210),
                    CanMainSubBoundary,
                    e => NMShapeCommandBindings.ChangeTopicNodeShapeType(e, ShapeType.Oval),
                    () => PreviewMapHelper.CreatePreviewMap(0, 3, 15),
                    LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29634))));
        }


        #endregion

        #region Connection Types

        /// <summary>
        /// Adds five styles, one for each ChildrenConnectionStyle value set here: Curved, Straight,
        /// RightAngled, Angled and Manual. None has an applicability check, and each sets only
        /// ChildrenConnectionStyle on the node.
        /// </summary>
        static void InitializeConnectionStyles()
        {
            // Captured by the preview lambda and read on every preview build; it stays 3.
            var connectionTopicCount = 3;

            Func<Map> previewCommand = () =>
                {
                    var previewMap = PreviewMapHelper.CreatePreviewMap(1, connectionTopicCount, 8);
                    // Every connection preview uses a children offset of 40, the same value as one
                    // of the ChildrenOffset spacing steps.
                    previewMap.RootTopic.View.TopicNodeStyle.LayoutStyle.ChildrenOffset = 40;
                    return previewMap;
                };

            // Labels use the two-argument Localize, with the same second key for all five
            // connection styles.
            ConnectionStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29185), ResourceStrings.GetDecodedString(29198)),
                e => e.View.TopicNodeStyle.ConnectionStyle.ChildrenConnectionStyle = ChildrenConnectionStyle.Curved,
                previewCommand));

            ConnectionStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29247), ResourceStrings.GetDecodedString(29198)),
                e => e.View.TopicNodeStyle.ConnectionStyle.ChildrenConnectionStyle = ChildrenConnectionStyle.Straight,
                previewCommand));

            ConnectionStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29217), ResourceStrings.GetDecodedString(29198)),
                e => e.View.TopicNodeStyle.ConnectionStyle.ChildrenConnectionStyle = ChildrenConnectionStyle.RightAngled,
                previewCommand));

            ConnectionStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29227), ResourceStrings.GetDecodedString(29198)),
                e => e.View.TopicNodeStyle.ConnectionStyle.ChildrenConnectionStyle = ChildrenConnectionStyle.Angled,
                previewCommand));

            // Manual is the last of the five entries.
            ConnectionStyles.Add(new GenericApplicationStyle<TopicNode>(
                LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29269), ResourceStrings.GetDecodedString(29198)),
                e => e.View.TopicNodeStyle.ConnectionStyle.ChildrenConnectionStyle = ChildrenConnectionStyle.Manual,
                previewCommand));
        }

        #endregion

        #region Boundary Styles

        /// <summary>
        /// Adds fifteen boundary styles in five shape families: Round, RoundLeft, Oval, Capsule and
        /// RoundCorners, each with small, medium and large steps. They share one checker, one
        /// preview factory and one helper that picks the boundary to edit.
        /// </summary>
        static void InitializeBoundaryStyles()
        {
            Func<Map> previewCommand = () =>
                {
                    var previewMap = PreviewMapHelper.CreatePreviewMap(1, 3, 8);

                    // The preview's root gets its boundary through GetOrCreateBoundary, and that
                    // boundary's fill is set to the WPF LightYellow color.
                    var boundaryTopic = previewMap.RootTopic.GetOrCreateBoundary();
                    boundaryTopic.View.TopicNodeStyle.FillStyle.SolidFillColor =
                        new NMColor(System.Windows.Media.Colors.LightYellow);

                    return previewMap;
                };

            // A null node is refused before any property is read. A node passes when it is a
            // boundary itself or when CanHaveBoundary is true.
            Func<TopicNode, bool> applicationChecker = e => e != null && (e.IsBoundary || e.CanHaveBoundary);

            // Styles are written to the boundary, not to the topic. A boundary node is edited
            // directly, while any other node's boundary is obtained through GetOrCreateBoundary.
            Func<TopicNode, TopicNode> getBoundary = e =>
                                                         {
                                                             if (!e.IsBoundary)
                                                                 return e.GetOrCreateBoundary();

                                                             return e;
                                                         };

            // The same three label keys name the steps of every family, so the trailing label is
            // what tells the families apart. These keys are also used for the repel-distance steps
            // 5, 30 and 60.
            var smallLabel = ResourceStrings.GetDecodedString(28912);
            var mediumLabel = ResourceStrings.GetDecodedString(28908);
            var largeLabel = ResourceStrings.GetDecodedString(29457);

            // Round family: margins 5, 15 and 30, with no BoundaryCornerAmount write, so a corner
            // amount left by an earlier style stays on the boundary.
            BoundaryStyles.Add(new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(smallLabel),
                                                                      applicationChecker,
                                                                      e =>
                                                                          {
                                                                              var boundary = getBoundary(e);
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryType = BoundaryType.Round;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryMargin = 5;
                                                                          },
                                                                      previewCommand,
                                                                      LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29550))));

            BoundaryStyles.Add(new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(mediumLabel),
                                                                      applicationChecker,
                                                                      e =>
                                                                          {
                                                                              var boundary = getBoundary(e);
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryType = BoundaryType.Round;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryMargin = 15;
                                                                          },
                                                                      previewCommand,
                                                                      LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29550))));

            BoundaryStyles.Add(new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(largeLabel),
                                                                      applicationChecker,
                                                                      e =>
                                                                          {
                                                                              var boundary = getBoundary(e);
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryType = BoundaryType.Round;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryMargin = 30;
                                                                          },
                                                                      previewCommand,
                                                                      LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29550))));

            // RoundLeft family: the corner amount equals the margin, 5, 15 and 30.
            BoundaryStyles.Add(new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(smallLabel),
                                                                      applicationChecker,
                                                                      e =>
                                                                          {
                                                                              var boundary = getBoundary(e);
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryType = BoundaryType.RoundLeft;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryMargin = 5;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryCornerAmount = 5; 
                                                                          },
                                                                      previewCommand,
                                                                      LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29571))));

            BoundaryStyles.Add(new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(mediumLabel),
                                                                      applicationChecker,
                                                                      e =>
                                                                          {
                                                                              var boundary = getBoundary(e);
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryType = BoundaryType.RoundLeft;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryMargin = 15;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryCornerAmount = 15;
                                                                          },
                                                                      previewCommand,
                                                                      LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29571))));

            BoundaryStyles.Add(new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(largeLabel),
                                                                      applicationChecker,
                                                                      e =>
                                                                          {
                                                                              var boundary = getBoundary(e);
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryType = BoundaryType.RoundLeft;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryMargin = 30;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryCornerAmount = 30;
                                                                          },
                                                                      previewCommand,
                                                                      LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29571))));

            // Oval family: same margin and corner pairs as RoundLeft, 5, 15 and 30.
            BoundaryStyles.Add(new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(smallLabel),
                                                                      applicationChecker,
                                                                      e =>
                                                                          {
                                                                              var boundary = getBoundary(e);
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryType = BoundaryType.Oval;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryMargin = 5;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryCornerAmount = 5;
                                                                          },
                                                                      previewCommand,
                                                                      LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29627))));

            BoundaryStyles.Add(new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(mediumLabel),
                                                                      applicationChecker,
                                                                      e =>
                                                                          {
                                                                              var boundary = getBoundary(e);
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryType = BoundaryType.Oval;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryMargin = 15;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryCornerAmount = 15;
                                                                          },
                                                                      previewCommand,
                                                                      LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29627))));

            BoundaryStyles.Add(new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(largeLabel),
                                                                      applicationChecker,
                                                                      e =>
                                                                          {
                                                                              var boundary = getBoundary(e);
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryType = BoundaryType.Oval;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryMargin = 30;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryCornerAmount = 30;
                                                                          },
                                                                      previewCommand,
                                                                      LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29627))));

            // Capsule family: same margin and corner pairs again, with its own trailing label.
            BoundaryStyles.Add(new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(smallLabel),
                                                                      applicationChecker,
                                                                      e =>
                                                                          {
                                                                              var boundary = getBoundary(e);
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryType = BoundaryType.Capsule;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryMargin = 5;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryCornerAmount = 5;
                                                                          },
                                                                      previewCommand,
                                                                      LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29255))));

            BoundaryStyles.Add(new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(mediumLabel),
                                                                      applicationChecker,
                                                                      e =>
                                                                          {
                                                                              var boundary = getBoundary(e);
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryType = BoundaryType.Capsule;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryMargin = 15;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryCornerAmount = 15;
                                                                          },
                                                                      previewCommand,
                                                                      LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29255))));

            BoundaryStyles.Add(new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(largeLabel),
                                                                      applicationChecker,
                                                                      e =>
                                                                          {
                                                                              var boundary = getBoundary(e);
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryType = BoundaryType.Capsule;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryMargin = 30;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryCornerAmount = 30;
                                                                          },
                                                                      previewCommand,
                                                                      LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29255))));

            // RoundCorners family: margins 0, 20 and 40 with no corner amount. Its trailing label
            // key is the one the angled-rectangle shape style uses for its name.
            BoundaryStyles.Add(new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(smallLabel),
                                                                      applicationChecker,
                                                                      e =>
                                                                          {
                                                                              var boundary = getBoundary(e);
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryType = BoundaryType.RoundCorners;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryMargin = 0;
                                                                          },
                                                                      previewCommand,
                                                                      LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29689))));

            BoundaryStyles.Add(new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(mediumLabel),
                                                                      applicationChecker,
                                                                      e =>
                                                                          {
                                                                              var boundary = getBoundary(e);
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryType = BoundaryType.RoundCorners;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryMargin = 20;
                                                                          },
                                                                      previewCommand,
                                                                      LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29689))));

            BoundaryStyles.Add(new GenericApplicationStyle<TopicNode>(LocalizeStringExtension.Localize(largeLabel),
                                                                      applicationChecker,
                                                                      e =>
                                                                          {
                                                                              var boundary = getBoundary(e);
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryType = BoundaryType.RoundCorners;
                                                                              boundary.View.TopicNodeStyle.ShapeStyle.BoundaryMargin = 40;
                                                                          },
                                                                      previewCommand,
                                                                      LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29689))));
        }

        #endregion

        #region Topic Styles

        /// <summary>
        /// Builds six groups of seven styles, 42 in all. Each group is one lead entry named by a
        /// fixed ResourceStrings key, followed by six entries from a loop over index 4 to 9. Every
        /// entry is limited by CanRoot and sets fill, text color and the glassy flag; all but one
        /// lead entry also set the stroke color. At the end, all are flagged to preview with the
        /// current color set.
        /// </summary>
        static void InitializeTopicStyles()
        {
            // All topic styles preview on one root topic drawn as a rectangle with stroke width 2
            // and fixed text. A new map is built on each call.
            Func<Map> previewCommand = () =>
                {
                    var previewMap = PreviewMapHelper.CreatePreviewMap(0);

                    previewMap.RootTopic.View.TopicNodeStyle.ShapeStyle.ShapeType = ShapeType.Rectangle;
                    previewMap.RootTopic.View.TopicNodeStyle.LineStyle.StrokeWidth = 2;
                    previewMap.RootTopic.Topic.PlainText = ResourceStrings.GetDecodedString(29991);

                    return previewMap;
                };

            // First group lead: fill and stroke come from the same color entry, and the glassy
            // effect is off.
            TopicStyles.Add(new GenericApplicationStyle<TopicNode>(
                                ResourceStrings.GetDecodedString(29263),
                                CanRoot,
                                e =>
                                    {
                                        e.View.TopicNodeStyle.FillStyle.SolidFillColor = new NMColor(ResourceStrings.GetDecodedString(29995));
                                        e.View.TopicNodeStyle.LineStyle.StrokeColor = new NMColor(ResourceStrings.GetDecodedString(29995));
                                        e.View.TopicNodeStyle.TextStyle.FontColor = new NMColor(ResourceStrings.GetDecodedString(29996));
                                        e.View.TopicNodeStyle.FillStyle.DrawsGlassyEffect = false;
                                    },
                                previewCommand));

            // The loop runs for index 4 through 9, six entries. Each name is a ResourceStrings
            // pattern filled with index + 1, so the names get 5 through 10.
            for (var i = 4; i < 10; i++)
            {
                // Copying i into index is required. A for-loop variable is one variable shared by
                // all iterations, so lambdas capturing i would all see 10, its value after the
                // loop, when a style is applied later.
                int index = i;
                TopicStyles.Add(new GenericApplicationStyle<TopicNode>(
                                    ResourceStrings.GetDecodedString(29303).FormatWith(index + 1),
                                    CanRoot,
                                    e =>
                                        {
                                            // Fill and stroke strings come from patterns filled
                                            // with index, so each loop entry formats a different
                                            // value, 4 through 9, into its colors.
                                            e.View.TopicNodeStyle.FillStyle.SolidFillColor =
                                                new NMColor(ResourceStrings.GetDecodedString(30021).FormatWith(index));
                                            e.View.TopicNodeStyle.LineStyle.StrokeColor =
                                                new NMColor(ResourceStrings.GetDecodedString(30028).FormatWith(index));
                                            e.View.TopicNodeStyle.TextStyle.FontColor = new NMColor(ResourceStrings.GetDecodedString(29996));
                                            e.View.TopicNodeStyle.FillStyle.DrawsGlassyEffect = false;
                                        },
                                    previewCommand));
            }

            // Second group lead: same fill entry as the first lead, with a different stroke entry.
            TopicStyles.Add(new GenericApplicationStyle<TopicNode>(
                                ResourceStrings.GetDecodedString(29263),
                                CanRoot,
                                e =>
                                    {
                                        e.View.TopicNodeStyle.FillStyle.SolidFillColor = new NMColor(ResourceStrings.GetDecodedString(29995));
                                        e.View.TopicNodeStyle.LineStyle.StrokeColor = new NMColor(ResourceStrings.GetDecodedString(30042));
                                        e.View.TopicNodeStyle.TextStyle.FontColor = new NMColor(ResourceStrings.GetDecodedString(29996));
                                        e.View.TopicNodeStyle.FillStyle.DrawsGlassyEffect = false;
                                    },
                                previewCommand));

            // The second loop keeps the first loop's fill pattern and uses another stroke pattern.
            for (var i = 4; i < 10; i++)
            {
                int index = i;
                TopicStyles.Add(new GenericApplicationStyle<TopicNode>(
                                    ResourceStrings.GetDecodedString(29303).FormatWith(index + 1),
                                    CanRoot,
                                    e =>
                                        {
                                            e.View.TopicNodeStyle.FillStyle.SolidFillColor =
                                                new NMColor(ResourceStrings.GetDecodedString(30021).FormatWith(index));
                                            e.View.TopicNodeStyle.LineStyle.StrokeColor =
                                                new NMColor(ResourceStrings.GetDecodedString(30071).FormatWith(index));
                                            e.View.TopicNodeStyle.TextStyle.FontColor = new NMColor(ResourceStrings.GetDecodedString(29996));
                                            e.View.TopicNodeStyle.FillStyle.DrawsGlassyEffect = false;
                                        },
                                    previewCommand));
            }

            // Third group: the lead swaps the fill and stroke entries of the second lead.
            TopicStyles.Add(new GenericApplicationStyle<TopicNode>(
                                ResourceStrings.GetDecodedString(29263),
                                CanRoot,
                                e =>
                                    {
                                        e.View.TopicNodeStyle.FillStyle.SolidFillColor = new NMColor(ResourceStrings.GetDecodedString(30042));
                                        e.View.TopicNodeStyle.LineStyle.StrokeColor = new NMColor(ResourceStrings.GetDecodedString(29995));
                                        e.View.TopicNodeStyle.TextStyle.FontColor = new NMColor(ResourceStrings.GetDecodedString(29996));
                                        e.View.TopicNodeStyle.FillStyle.DrawsGlassyEffect = false;
                                    },
                                previewCommand));

            for (var i = 4; i < 10; i++)
            {
                int index = i;
                TopicStyles.Add(new GenericApplicationStyle<TopicNode>(
                                    ResourceStrings.GetDecodedString(29303).FormatWith(index + 1),
                                    CanRoot,
                                    e =>
                                        {
                                            // Fill and stroke patterns are those of the second
                                            // loop, swapped.
                                            e.View.TopicNodeStyle.FillStyle.SolidFillColor =
                                                new NMColor(ResourceStrings.GetDecodedString(30071).FormatWith(index));
                                            e.View.TopicNodeStyle.LineStyle.StrokeColor =
                                                new NMColor(ResourceStrings.GetDecodedString(30021).FormatWith(index));
                                            e.View.TopicNodeStyle.TextStyle.FontColor = new NMColor(ResourceStrings.GetDecodedString(29996));
                                            e.View.TopicNodeStyle.FillStyle.DrawsGlassyEffect = false;
                                        },
                                    previewCommand));
            }

            // Fourth group lead: one entry gives both fill and stroke.
            TopicStyles.Add(new GenericApplicationStyle<TopicNode>(
                                ResourceStrings.GetDecodedString(29263),
                                CanRoot,
                                e =>
                                    {
                                        e.View.TopicNodeStyle.FillStyle.SolidFillColor = new NMColor(ResourceStrings.GetDecodedString(30047));
                                        e.View.TopicNodeStyle.LineStyle.StrokeColor = new NMColor(ResourceStrings.GetDecodedString(30047));
                                        e.View.TopicNodeStyle.TextStyle.FontColor = new NMColor(ResourceStrings.GetDecodedString(29996));
                                        e.View.TopicNodeStyle.FillStyle.DrawsGlassyEffect = false;
                                    },
                                previewCommand));

            for (var i = 4; i < 10; i++)
            {
                int index = i;
                TopicStyles.Add(new GenericApplicationStyle<TopicNode>(
                                    ResourceStrings.GetDecodedString(29303).FormatWith(index + 1),
                                    CanRoot,
                                    e =>
                                        {
                                            // Fill and stroke use the same pattern and index, so
                                            // both get the same color string.
                                            e.View.TopicNodeStyle.FillStyle.SolidFillColor =
                                                new NMColor(ResourceStrings.GetDecodedString(30071).FormatWith(index));
                                            e.View.TopicNodeStyle.LineStyle.StrokeColor =
                                                new NMColor(ResourceStrings.GetDecodedString(30071).FormatWith(index));
                                            e.View.TopicNodeStyle.TextStyle.FontColor = new NMColor(ResourceStrings.GetDecodedString(29996));
                                            e.View.TopicNodeStyle.FillStyle.DrawsGlassyEffect = false;
                                        },
                                    previewCommand));
            }

            // The glassy group. This lead sets no StrokeColor, so the node's stroke stays as it
            // was, and it turns DrawsGlassyEffect on, as do the six loop entries after it.
            TopicStyles.Add(new GenericApplicationStyle<TopicNode>(
                                ResourceStrings.GetDecodedString(29263),
                                CanRoot,
                                e =>
                                    {
                                        e.View.TopicNodeStyle.FillStyle.SolidFillColor = new NMColor(ResourceStrings.GetDecodedString(29995));
                                        e.View.TopicNodeStyle.TextStyle.FontColor = new NMColor(ResourceStrings.GetDecodedString(29996));
                                        e.View.TopicNodeStyle.FillStyle.DrawsGlassyEffect = true;
                                    },
                                previewCommand));

            for (var i = 4; i < 10; i++)
            {
                int index = i;
                TopicStyles.Add(new GenericApplicationStyle<TopicNode>(
                                    ResourceStrings.GetDecodedString(29303).FormatWith(index + 1),
                                    CanRoot,
                                    e =>
                                        {
                                            e.View.TopicNodeStyle.FillStyle.SolidFillColor =
                                                new NMColor(ResourceStrings.GetDecodedString(30021).FormatWith(index));
                                            e.View.TopicNodeStyle.LineStyle.StrokeColor =
                                                new NMColor(ResourceStrings.GetDecodedString(30078).FormatWith(index));
                                            e.View.TopicNodeStyle.TextStyle.FontColor = new NMColor(ResourceStrings.GetDecodedString(29996));
                                            e.View.TopicNodeStyle.FillStyle.DrawsGlassyEffect = true;
                                        },
                                    previewCommand));
            }

            // Sixth group lead: a fill entry of its own, with the stroke entry used by the first
            // lead.
            TopicStyles.Add(new GenericApplicationStyle<TopicNode>(
                                ResourceStrings.GetDecodedString(29263),
                                CanRoot,
                                e =>
                                    {
                                        e.View.TopicNodeStyle.FillStyle.SolidFillColor = new NMColor(ResourceStrings.GetDecodedString(30016));
                                        e.View.TopicNodeStyle.LineStyle.StrokeColor = new NMColor(ResourceStrings.GetDecodedString(29995));
                                        e.View.TopicNodeStyle.TextStyle.FontColor = new NMColor(ResourceStrings.GetDecodedString(29996));
                                        e.View.TopicNodeStyle.FillStyle.DrawsGlassyEffect = false;
                                    },
                                previewCommand));

            for (var i = 4; i < 10; i++)
            {
                int index = i;
                TopicStyles.Add(new GenericApplicationStyle<TopicNode>(
                                    ResourceStrings.GetDecodedString(29303).FormatWith(index + 1),
                                    CanRoot,
                                    e =>
                                        {
                                            // The fill pattern key is the one this group's lead
                                            // used as a plain color, now filled with index.
                                            e.View.TopicNodeStyle.FillStyle.SolidFillColor =
                                                new NMColor(ResourceStrings.GetDecodedString(30016).FormatWith(index));
                                            e.View.TopicNodeStyle.LineStyle.StrokeColor =
                                                new NMColor(ResourceStrings.GetDecodedString(30021).FormatWith(index));
                                            e.View.TopicNodeStyle.TextStyle.FontColor = new NMColor(ResourceStrings.GetDecodedString(29996));
                                            e.View.TopicNodeStyle.FillStyle.DrawsGlassyEffect = false;
                                        },
                                    previewCommand));
            }

            // Every entry added above is a GenericApplicationStyle<TopicNode>, so the Where and
            // Cast keep all 42 and each one gets the preview flag.
            foreach (var styleX in TopicStyles.Where(e => e is GenericApplicationStyle<TopicNode>).Cast<GenericApplicationStyle<TopicNode>>())
            {
                styleX.UseCurrentColorSetForPreview = true;
            }
        }
        #endregion
    }
}
