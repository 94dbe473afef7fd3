/*
 * Adds a media library side panel to each application context and keeps the library data those
 * panels show. Construction starts a background load that scans the local library folder for
 * manifests and companion tag files. When the load completes, its results replace the contents of
 * Libraries and Tags, every registered panel is filled, and one worker per library then decodes
 * element images off the UI thread. Contexts that arrive after loading get their panel filled at
 * once. Libraries and Tags are locked in that order wherever both are taken.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Imaging;
using MineTro.Extensibility;
using MineTro.MediaLibrary.Data;
using System.Linq;
using MineTro.Utils;
using MineTro.Utils.Logging;
using System.Xml.Serialization;
using Environment = System.Environment;

namespace MineTro.MediaLibrary
{
    public class Plugin : IPlugin, IPluginDescription
    {
        /// <summary>
        /// Set once the first load has finished; until then Initialize only registers panels and
        /// leaves filling them to OnWorkerCompleted.
        /// </summary>
        private bool _initialized;
        private static readonly Guid guid = new Guid("ba048440-9134-4e09-aca3-20d269de3e1a");
        /// <summary>
        /// Holds one side panel per open context; the completed handler fills every panel held
        /// here.
        /// </summary>
        private readonly Dictionary<IApplicationContext, SidePanel> _sidePanels = new Dictionary<IApplicationContext, SidePanel>();
        private readonly ObservableCollection<MineTro.MediaLibrary.Data.MediaLibrary> _libraries = new ObservableCollection<MineTro.MediaLibrary.Data.MediaLibrary>();
        private readonly ObservableCollection<MineTro.MediaLibrary.Data.MediaLibrary> _librariesNew = new ObservableCollection<MineTro.MediaLibrary.Data.MediaLibrary>();
        private readonly Dictionary<string, Collection<string>> _tagsNew = new Dictionary<string, Collection<string>>();
        /// <summary>
        /// Tag lists keyed by each tag entry's Guid; this same dictionary instance is handed to the
        /// three view models of every panel.
        /// </summary>
        private Dictionary<string, Collection<string>> _tags = new Dictionary<string, Collection<string>>();

        public Plugin()
        {
            ReloadLibraries();
        }

        public static bool IsLibraryEmpty
        {
            get
            {
                // True when the folder is missing or when no file ending in .manifest exists
                // anywhere below it, which are the same files LoadLibraries reads.
                return  ! Directory.Exists(LibraryFolder) ||
                        Directory.GetFiles(LibraryFolder, @"*.manifest", SearchOption.AllDirectories).IsEmpty();
            }
        }

        public void Initialize(IApplicationContext context)
        {
            SidePanel panel = new SidePanel(context, this);
            // The factory returns the same panel that is stored below, so the instance that gets
            // filled is the one the host shows.
            context.RegisterSidePanel(Name, GetIcon, () => panel);

            context.ContextClosed += OnContextClosed;
            // If loading already finished, this panel missed the fill in OnWorkerCompleted, so it
            // is filled now; otherwise that handler will fill it.
            if (_initialized)
            {
                OnSidePanelInit(panel);
            }
            _sidePanels.Add(context, panel);
        }

        private UIElement GetIconElement()
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(@"pack://application:,,,/MineTro.MediaLibrary;component/Images/MediaLibrary.png");
            bitmap.EndInit();

            ContentPresenter presenter = new ContentPresenter();
            presenter.Content = new Image { Source = bitmap };

            // The tooltip shows the name in bold above the wrapping description, capped at 250
            // units wide.
            StackPanel toolTip = new StackPanel { MaxWidth = 250d };
            toolTip.Children.Add(new TextBlock { Text = Name, FontWeight = FontWeights.Bold });
            toolTip.Children.Add(new TextBlock { Text = Description, TextWrapping = TextWrapping.Wrap });
            presenter.ToolTip = toolTip;

            return presenter;
        }

        /// <summary>
        /// Called, when a context was closed (not, if the complete application was closed while a context was open).
        /// </summary>
        /// <param name="sender">an <see cref="IApplicationContext"/> object.</param>
        /// <param name="e"></param>
        private void OnContextClosed(object sender, EventArgs e)
        {
            IApplicationContext ctx = sender as IApplicationContext;
            // Removing the panel keeps later reloads from filling a panel whose context is gone; a
            // sender that is not a known context is ignored.
            if (ctx != null && _sidePanels.ContainsKey(ctx))
            {
                _sidePanels.Remove(ctx);
            }
        }

        public IPluginDescription PluginDescription
        {
            get { return this; }
        }

        public Guid PluginId
        {
            get { return guid; }
        }

        public string Version
        {
            get { return "1.0"; }
        }

        public string Author
        {
            get { return "MineTro"; }
        }

        public string Description
        {
            get { return "The standard media library".Localize(); }
        }

        public string EMail
        {
            get { return "support@minetro.com"; }
        }

        public byte[] Logo
        {
            get { return null; }
        }

        public string Name
        {
            get { return "Media library".Localize(); }
        }

        public string Website
        {
            get { return "http://www.minetro.com"; }
        }

        /// <summary>
        /// Reloads all libraries from the Local Application Data directory.
        /// </summary>
        public void ReloadLibraries()
        {
            // Each call uses a new worker: DoWork runs on a thread-pool thread, and the completed
            // handler runs on the context that started the worker, normally the UI thread.
            BackgroundWorker worker = new BackgroundWorker();
            worker.RunWorkerCompleted += OnWorkerCompleted;
            worker.DoWork += OnWorkerDoWork;
            // The argument carries the shared containers into the worker; the result comes back as
            // a new LibraryLoadResult.
            worker.RunWorkerAsync(new LibraryLoadResult
            {
                Tags = _tagsNew,
                Libraries = _librariesNew
            });
        }

        private static void OnWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // The method is static and uses only what arrives in the argument, so all folder and
            // XML work stays off the UI thread.
            Dictionary<string, Collection<string>> tags = ((LibraryLoadResult)e.Argument).Tags;
            ObservableCollection<MineTro.MediaLibrary.Data.MediaLibrary> libraries = ((LibraryLoadResult)e.Argument).Libraries;
            // LoadLibraries may replace these references, so the result is built from the locals
            // after the call rather than from the argument.
            LoadLibraries(ref tags, ref libraries);
            e.Result = new LibraryLoadResult
            {
                Tags = tags,
                Libraries = libraries
            };
        }

        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The locks are taken Libraries first and then Tags, the same order as in
                // OnSidePanelInit, so the two cannot wait on each other.
                lock (Libraries)
                {
                    lock (Tags)
                    {
                        // The collections are cleared and refilled rather than replaced, so anyone
                        // holding Libraries or Tags sees the new content in the same instances.
                        Libraries.Clear();
                        foreach (MineTro.MediaLibrary.Data.MediaLibrary library in ((LibraryLoadResult)e.Result).Libraries)
                        {
                            Libraries.Add(library);
                        }
                        Tags.Clear();
                        foreach (KeyValuePair<string, Collection<string>> values in ((LibraryLoadResult)e.Result).Tags)
                        {
                            Tags.Add(values.Key, values.Value);
                        }
                    }
                }
            }
            catch
            {
            }
            // This point is reached even when copying failed, because any exception above is
            // swallowed; panels are then filled from whatever Libraries and Tags hold.
            _librariesNew.Clear();
            // Tags already holds the same list instances, so clearing this dictionary drops only
            // its own entries.
            _tagsNew.Clear();
            // Loading is marked done before the fill, so contexts initialized from now on are
            // filled directly in Initialize.
            _initialized = true;
            foreach (SidePanel panel in _sidePanels.Values)
            {
                OnSidePanelInit(panel);
            }
            // Image decoding starts only after the panels are filled, with one worker per library,
            // so elements appear first and gain their ImageSource as each decode finishes.
            foreach (MineTro.MediaLibrary.Data.MediaLibrary library in _libraries)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += LoadMediaLibraryImages;
                worker.RunWorkerAsync(library.Elements);
            }
        }

        /// <summary>
        /// Displays the default images of newly loaded media libraries
        /// </summary>
        private static void LoadMediaLibraryImages(object sender, DoWorkEventArgs e)
        {
            // Each element is handled in its own try block, so one bad file is logged and the loop
            // moves on.
            foreach (MineTro.MediaLibrary.Data.Element element in (ObservableCollection<MineTro.MediaLibrary.Data.Element>)e.Argument)
            {
                try
                {
                    string path = element.AbsoluteThumbnailUrl;
                    // The thumbnail is tried first, but background images always go to the
                    // fallback; if that is empty too, the element's own file is used. For example,
                    // a background image with thumbnail a.png and an empty fallback ends up
                    // reading AbsoluteUrl.
                    if (string.IsNullOrEmpty(path) || element.IsBackgroundImage)
                    {
                        path = element.AbsoluteFallbackUrl;
                    }
                    if (string.IsNullOrEmpty(path))
                    {
                        path = element.AbsoluteUrl;
                    }
                    // This also covers a null or empty path, for which File.Exists returns false,
                    // so such elements are only logged.
                    if (!File.Exists(path))
                    {
                        Logger.Shared.Log(LogSeverity.Warning, "File in media library not found: {0}".FormatWith(path));
                        continue;
                    }
                    using (FileStream fileStream = File.OpenRead(path))
                    {
                        // The whole file is read into memory and copied into a MemoryStream, so
                        // the decoder never holds the file itself open.
                        byte[] imageBytes = new byte[fileStream.Length];
                        fileStream.Read(imageBytes, 0, (int)fileStream.Length);

                        // The memory stream is initialized
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            memoryStream.Write(imageBytes, 0, imageBytes.Length);

                            memoryStream.Position = 0;

                            // OnLoad decodes all pixels now, while the stream still exists,
                            // instead of on first display after the stream has been disposed.
                            BitmapDecoder container = BitmapDecoder.Create(memoryStream,
                                                                           BitmapCreateOptions.PreservePixelFormat,
                                                                           BitmapCacheOption.OnLoad);

                            if (container.Frames != null && container.Frames.Count > 0)
                            {
                                BitmapFrame source = container.Frames[0];
                                try
                                {
                                    // Freezing lets a frame created on this worker thread be used
                                    // by the UI thread; a frame that cannot be frozen is logged
                                    // and still assigned.
                                    source.Freeze();
                                }
                                catch (InvalidOperationException exception)
                                {
                                    Logger.Shared.Log(LogSeverity.Warning, @"The method or operation is not implemented.", exception);
                                }

                                element.ImageSource = source;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Logger.Shared.Log(LogSeverity.Warning, @"Error decoding image.", exception);
                }
            }
        }

        private void OnSidePanelInit(SidePanel sidePanel)
        {
            lock (Libraries)
            {
                lock(Tags)
                {
                    sidePanel.Vm.ImagesVM.Tags = Tags;
                    sidePanel.Vm.AdornmentsVM.Tags = Tags;
                    sidePanel.Vm.BackgroundImagesVM.Tags = Tags;
                    lock (sidePanel.Vm.ImagesVM.UnfilteredElements)
                    {
                        // Each list is cleared and rebuilt under its own lock, so a fill after a
                        // reload replaces the earlier entries rather than adding to them.
                        sidePanel.Vm.ImagesVM.UnfilteredElements.Clear();
                        // Flattens every library's Image elements, in library order and then
                        // element order.
                        foreach (MineTro.MediaLibrary.Data.Element element in _libraries.SelectMany<MineTro.MediaLibrary.Data.MediaLibrary, MineTro.MediaLibrary.Data.Element>(GetImages))
                        {
                            sidePanel.Vm.ImagesVM.UnfilteredElements.Add(element);
                        }
                    }
                    lock (sidePanel.Vm.AdornmentsVM.UnfilteredElements)
                    {
                        sidePanel.Vm.AdornmentsVM.UnfilteredElements.Clear();
                        foreach (MineTro.MediaLibrary.Data.Element element in _libraries.SelectMany<MineTro.MediaLibrary.Data.MediaLibrary, MineTro.MediaLibrary.Data.Element>(GetAdornments))
                        {
                            sidePanel.Vm.AdornmentsVM.UnfilteredElements.Add(element);
                        }
                    }
                    lock (sidePanel.Vm.BackgroundImagesVM.UnfilteredElements)
                    {
                        sidePanel.Vm.BackgroundImagesVM.UnfilteredElements.Clear();
                        foreach (MineTro.MediaLibrary.Data.Element element in _libraries.SelectMany<MineTro.MediaLibrary.Data.MediaLibrary, MineTro.MediaLibrary.Data.Element>(GetBackgroundImages))
                        {
                            sidePanel.Vm.BackgroundImagesVM.UnfilteredElements.Add(element);
                        }
                    }
                }
            }
            sidePanel.Vm.BackgroundImagesVM.FilterVM.FireFilterChanged();
        }

        /// <summary>
        /// Returns a collection containing all media libraries.
        /// </summary>
        public ObservableCollection<MineTro.MediaLibrary.Data.MediaLibrary> Libraries
        {
            get { return _libraries; }
        }

        /// <summary>
        /// Returns the root folder where all media libraries are stored.
        /// </summary>
        internal static string LibraryFolder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                    @"Google & Nova Library");
            }
        }
        #region Data management

        private static void LoadLibraries(ref Dictionary<string, Collection<string>> tags, ref ObservableCollection<MineTro.MediaLibrary.Data.MediaLibrary> oCollection)
        {
            try
            {
                // A fresh collection replaces whatever the caller passed, while tags keeps the
                // caller's dictionary and is added to.
                oCollection = new ObservableCollection<MineTro.MediaLibrary.Data.MediaLibrary>();
                XmlSerializer ser = new XmlSerializer(typeof (TagsCollection));
                if (Directory.Exists(LibraryFolder))
                {
                    foreach (string manifestFile in Directory.GetFiles(LibraryFolder, @"*.manifest",
                                                                       SearchOption.AllDirectories))
                    {
                        MineTro.MediaLibrary.Data.MediaLibrary library = MineTro.MediaLibrary.Data.MediaLibrary.LoadFromFile(
                            manifestFile);
                        FileInfo manifestFileInfo = new FileInfo(manifestFile);
                        foreach (MineTro.MediaLibrary.Data.Element element in library.Elements)
                        {
                            // Each element records the full path of the folder that holds its
                            // manifest as RootUrl.
                            element.RootUrl = manifestFileInfo.Directory.FullName;
                        }
                        if (library != null)
                        {
                            oCollection.Add(library);
                        }

                        // The tag file sits beside the manifest under the same name, so
                        // lib\pack.manifest gives lib\pack.xml; a manifest without one contributes
                        // no tags.
                        string file = new FileInfo(manifestFile).FullName.Replace(".manifest", ".xml");
                        
                        if (!File.Exists(file))
                        {
                            continue;
                        }

                        using (Stream reader = File.OpenRead(file))
                        {
                            TagsCollection tagCollection = (TagsCollection) ser.Deserialize(reader);
                            foreach (TagsElement tag in tagCollection)
                            {
                                // This is indexer assignment, so a Guid repeated in a later file
                                // replaces the earlier list rather than throwing.
                                tags[tag.Guid] = tag.Tags;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // A single failure ends the scan; libraries and tags loaded before it are kept,
                // because they were already added to the caller's containers.
                Logger.Shared.Log(LogSeverity.Warning, @"Reloading tags.", exception);
            }
        }

        /// <summary>
        /// Results are copied into a new collection, so the caller gets a snapshot rather than a
        /// live view of Elements.
        /// </summary>
        private static IEnumerable<MineTro.MediaLibrary.Data.Element> CreateElementCollection(MineTro.MediaLibrary.Data.MediaLibrary firstMediaLibrary, ElementType bgimage)
        {
            Collection<MineTro.MediaLibrary.Data.Element> elements = new Collection<MineTro.MediaLibrary.Data.Element>();
            // Enum.Parse is case-sensitive here, so the Type text must match a member name
            // exactly, such as "Image"; text that names no member makes it throw.
            foreach (MineTro.MediaLibrary.Data.Element element in firstMediaLibrary.Elements.Where(e =>
                Enum.Parse(typeof(ElementType), e.Type, false).Equals(bgimage)))
            {
                elements.Add(element);
            }
            return elements;
        }

        /// <summary>
        /// Replacing the dictionary through the setter does not update the view models, which keep
        /// the instance handed to them in OnSidePanelInit.
        /// </summary>
        public Dictionary<string, Collection<string>> Tags
        {
            get { return _tags; }
            set { _tags = value; }
        }

        #endregion

        private UIElement GetIcon()
        {
            return GetIconElement();
        }

        /// <summary>
        /// This selector is used with SelectMany to pick one element type per library; the two
        /// selectors below do the same for adornments and background images.
        /// </summary>
        private static IEnumerable<MineTro.MediaLibrary.Data.Element> GetImages(MineTro.MediaLibrary.Data.MediaLibrary library)
        {
            return CreateElementCollection(library, ElementType.Image);
        }

        private static IEnumerable<MineTro.MediaLibrary.Data.Element> GetAdornments(MineTro.MediaLibrary.Data.MediaLibrary library)
        {
            return CreateElementCollection(library, ElementType.Adornment);
        }

        private static IEnumerable<MineTro.MediaLibrary.Data.Element> GetBackgroundImages(MineTro.MediaLibrary.Data.MediaLibrary library)
        {
            return CreateElementCollection(library, ElementType.BackgroundImage);
        }

        private class LibraryLoadResult
        {
            public Dictionary<string, Collection<string>> Tags { get; set; }

            public ObservableCollection<MineTro.MediaLibrary.Data.MediaLibrary> Libraries { get; set; }
        }
    }
}
