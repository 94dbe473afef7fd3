/*
 * Holds the application-wide style and template collections and keeps them in step. Styles and
 * Themes come from ThemeStyleProvider; Initialize hooks Styles, creates the custom template
 * folder, starts the provider and builds the two gallery lists. The galleries are rebuilt whenever
 * Styles or the recently used list changes, with recent styles listed before the rest. Templates
 * load lazily: the first read of TemplateMaps or TemplateDocuments starts a background thread that
 * imports each template file and hands finished documents to the UI dispatcher. AddTemplate
 * reloads one file the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Collections.Specialized;
using System.Threading;
using MineTro.Data;
using MineTro.Data.Styles;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;
using System.Windows;
using System.Windows.Threading;
using Style = MineTro.Data.Styles.Style;
using Theme = MineTro.Data.Styles.Theme;

namespace MineTro.GUI {
    public static class DataProvider {
        /// <summary>
        /// Cached path, filled on the first read of CustomTemplateDirectory.
        /// </summary>
        private static string _customTemplateDirectory;
        public static string CustomTemplateDirectory {
            get {
                if (_customTemplateDirectory == null) {
                    // Resolves to MineTro\Templates under the user's Personal folder, and creates
                    // the folder on first read if it is missing.
                    _customTemplateDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "MineTro\\Templates");
                    if (!Directory.Exists(_customTemplateDirectory))
                        MineTro.Utils.IO.Path.CreateDirectoryRecursively(_customTemplateDirectory);
                }
                return _customTemplateDirectory;
            }
        }
        /// <summary>
        /// Creates the lists before any other member can touch them. The galleries reject
        /// duplicates because RegenerateGalleryLists can offer the same style from both
        /// LastUsedStyles and Styles. Styles and Themes take whatever collections
        /// ThemeStyleProvider exposes.
        /// </summary>
        static DataProvider() {
            LastUsedStyles = new NMList<Style>();
            LastUsedStyles.CollectionChanged += LastUsedStyles_CollectionChanged;

            GalleryBackgroundStyles = new NMList<Style>();
            GalleryBackgroundStyles.AllowDuplicates = false;

            GalleryShapeStyles = new NMList<Style>();
            GalleryShapeStyles.AllowDuplicates = false;

            Styles = ThemeStyleProvider.LoadedStyles;
            Themes = ThemeStyleProvider.LoadedThemes;

            RecentFiles = new RecentFiles(".nmind");
        }
        public static void Initialize() {
            string binaryDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string StyleDirectory = Path.Combine(binaryDir, "InbuiltStyles");

            // Subscribed before ThemeStyleProvider.Initialize runs, so any change it makes to
            // Styles already prunes recent styles and rebuilds the galleries.
            Styles.CollectionChanged += new NotifyCollectionChangedEventHandler(Styles_CollectionChanged);

            // Reads the property only to force the custom template folder to exist.
            var _ = CustomTemplateDirectory;
            ThemeStyleProvider.Initialize();
            // Builds the galleries once, even if loading raised no change event.
            RegenerateGalleryLists();
            }

        private static void Styles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Stale entries are gathered first and removed afterwards, so LastUsedStyles is not
            // changed while it is being enumerated. Each removal also fires
            // LastUsedStyles_CollectionChanged, which rebuilds the galleries.
            List<Style> toDelete = new List<Style>();

            foreach (Style style in LastUsedStyles) {
                if (!Styles.Contains(style))
                    toDelete.Add(style);
            }

            foreach (Style style in toDelete) LastUsedStyles.Remove(style);

            RegenerateGalleryLists();
        }

        private static void LastUsedStyles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            RegenerateGalleryLists();
        }

        /// <summary>
        /// Rebuilds both galleries from scratch, taking recent styles first and then all of Styles
        /// in order. Map styles go to the background gallery and Graphic styles to the shape
        /// gallery. The count is checked before each add, so a gallery holds at most 15 entries: at
        /// Count 14 one more is added, and at 15 no more are added.
        /// </summary>
        private static void RegenerateGalleryLists() {
            GalleryBackgroundStyles.Clear();
            GalleryShapeStyles.Clear();

            foreach (Style style in LastUsedStyles) {
                if ((style.Type == StyleType.Map) && (GalleryBackgroundStyles.Count <= 14))
                    GalleryBackgroundStyles.Add(style);

                if ((style.Type == StyleType.Graphic) && (GalleryShapeStyles.Count <= 14))
                    GalleryShapeStyles.Add(style);
            }
            foreach (Style style in Styles) {
                if ((style.Type == StyleType.Map) && (GalleryBackgroundStyles.Count <= 14))
                    GalleryBackgroundStyles.Add(style);

                if ((style.Type == StyleType.Graphic) && (GalleryShapeStyles.Count <= 14))
                    GalleryShapeStyles.Add(style);
            }
        }

        /// <summary>
        /// Reloads a single template file. Nothing happens before template loading has started, or
        /// when the name is empty, the file is missing, or the extension is not .nmtemplate in any
        /// letter case.
        /// </summary>
        public static void AddTemplate(string filename) {
            if (_templateDocs == null || String.IsNullOrEmpty(filename) || File.Exists(filename) == false || Path.GetExtension(filename).ToLower() != ".nmtemplate")
                return;

            foreach (NMMapsDoc doc in _templateDocs) {
                string path = doc.Filename;
                if (String.IsNullOrEmpty(path)) continue;
                
                
                string myPath = System.IO.Path.GetFullPath(filename);
                string templatePath = System.IO.Path.GetFullPath(path);

                // A document already loaded from the same full path is dropped together with its
                // maps, so the reload does not add a second copy. The break stops enumerating the
                // list that was just modified.
                if (myPath == templatePath) {
                    foreach (NMMap map in doc.Maps)
                        _templateMaps.Remove(map);
                    _templateDocs.Remove(doc);
                    break;
                }
            }

            // Imports on its own low-priority background thread. Unlike AsyncLoadTemplates, it
            // does not set TemplatesLoading.
            Thread bgLoader = new Thread(() => {
                LoadTemplate(filename);
                });

            bgLoader.IsBackground = true;
            bgLoader.Priority = ThreadPriority.BelowNormal;
            bgLoader.Name = "TemplateLoader";
            bgLoader.Start();
        }

        #region TemplateMaps
        /// <summary>
        /// Marked volatile because the loader thread writes it while other threads read it.
        /// </summary>
        static volatile bool templatesLoading = false;
        public static bool TemplatesLoading {
            get {
                return templatesLoading;
            }
            private set {
                templatesLoading = value;
                // Raised with a null sender on whichever thread sets the value, which is the
                // loader thread.
                if (TemplatesLoadingChanged != null) TemplatesLoadingChanged(null, EventArgs.Empty);
            }
        }

        public static event EventHandler TemplatesLoadingChanged;

        private static void AsyncLoadTemplates() {
            // The empty lists are created synchronously before the thread starts, so the getters
            // return non-null at once and do not start a second load.
            _templateMaps = new NMList<NMMap>();
            _templateDocs = new NMList<NMMapsDoc>();
            Thread bgLoader = new Thread(() => {
                TemplatesLoading = true;
                try {
                    string binaryDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    string templateDirectory = Path.Combine(binaryDir, "Templates");
                
                    // Bundled templates beside the executable are read first, then the user's
                    // custom folder. A folder that does not exist is skipped.
                    List<string> directories = new List<string>() { templateDirectory, CustomTemplateDirectory };

                    foreach (string directory in directories) {
                        if (Directory.Exists(directory) == false) continue;

                        string[] files = Directory.GetFiles(directory, "*.NMTemplate");
                        foreach (string file in files)
                            LoadTemplate(file);
                    }
                } finally {
                    // Reset in finally so the flag clears even if a directory scan throws.
                    TemplatesLoading = false;
                }
            });

            bgLoader.IsBackground = true;
            bgLoader.Priority = ThreadPriority.BelowNormal;
            bgLoader.Name = "TemplateLoader";
            bgLoader.Start();
        }

        /// <summary>
        /// Tries each import plugin in turn until one imports the file. A plugin that returns null,
        /// or that throws (the error is logged), lets the next plugin try. The break after a
        /// success ends the search.
        /// </summary>
        private static void LoadTemplate(string file) {
            foreach (Type type in PluginManager.Instance.ImportPlugins) {
                IImport importer = Activator.CreateInstance(type) as IImport;

                if (importer.CanImportDocument(file)) {
                    try {
                        NMMapsDoc doc = importer.ImportDocument(file);

                        if(doc == null) continue;

                        foreach (NMMap map in doc.Maps) {
                            MapPreview prev = MapPreview.GetPreview(map);
                            var imageSource = prev.ImageSource; //Just to warm up the preview
                        }

                        // The shared collections are changed only through the UI dispatcher, at
                        // Background priority, never directly from the loader thread.
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action<NMMapsDoc>(
                            (adoc) => {
                                TemplateDocuments.Add(adoc);
                                TemplateMaps.AddRange(adoc.Maps);    
                            })
                        , doc);
                    } catch (Exception ex) {
                        Logger.Shared.Log(LogSeverity.Error, "could not load template file", file, ex);
                        continue;
                    }
                    break;
                }
            }
        }

        #endregion

        #region Styles

        private static NMList<Style> LastUsedStyles { get; set; }
        /// <summary>
        /// Shifts the style to the top of the last used styles so the user will see
        /// it when he clicks on the "Styles" button in the toolbar. 
        /// </summary>
        /// <param name="style"></param>
        public static void AddToLastUsedStyles(Style style) {
            if (style == null) return;

            // Removing and then inserting at index 0 moves an existing entry to the front instead
            // of duplicating it. Entries past 20 are cut from the end: with 20 items, adding a new
            // style gives 21 and the last one is dropped. Each change rebuilds the galleries
            // through the change handler.
            LastUsedStyles.Remove(style);
            LastUsedStyles.Insert(0, style);
            while(LastUsedStyles.Count > 20)
                LastUsedStyles.RemoveAt(LastUsedStyles.Count - 1);
        }

        public static NMList<Style> Styles { get; private set; }
        public static NMList<Style> GalleryShapeStyles { get; private set; }
        public static NMList<Style> GalleryBackgroundStyles { get; private set; }
        public static NMList<Theme> Themes { get; private set; }

        #endregion

        #region Templates
        /// <summary>
        /// The first read starts background loading and returns the still-empty list, which fills
        /// in later on the UI thread.
        /// </summary>
        public static NMList<NMMap> TemplateMaps {
            get {
                if (_templateMaps == null)
                    InitTemplates();
                return _templateMaps;
            }
        }

        /// <summary>
        /// Tests _templateMaps as well, since AsyncLoadTemplates creates both lists together.
        /// </summary>
        public static NMList<NMMapsDoc> TemplateDocuments {
            get {
                if (_templateMaps == null)
                    InitTemplates();

                return _templateDocs;
            }
        }

        private static NMList<NMMapsDoc> _templateDocs;
        private static NMList<NMMap> _templateMaps;

        private static void InitTemplates() {
            if (_templateMaps == null) {
                AsyncLoadTemplates();
            }
        }

        #endregion

        public static RecentFiles RecentFiles { get; private set; }
    }
}
