/*
 * Opens map documents from a path, a converter's extension or a file dialog, and saves them
 * through a save dialog that routes each file to a matching export converter or to the document
 * manager's native save. Before a dialog save, thumbnails are brought up to date, and template
 * saves can first edit the document's title, description and tags in one undo group. Other members
 * keep one floating format tool window and give it reflected command bindings, run one-time
 * start-up work on the first activation, and track the active window and open windows. The rest
 * serve the selection and plugin interfaces. The shared state includes floatingWindow, the static
 * openWindows and activeWindow, and the initialized and firstActivation flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DevComponents.WpfRibbon;
using MineTro.Common;
using MineTro.Controller;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using MineTro.Wpf;
using MineTro.Gui;
using MineTro.Gui.Panels;
using MineTro.ErrorReporting;
using MineTro.GUI.Dialogs;
using MineTro.Gui.View;
using MineTro.MainApplication.Ribbon;
using MineTro.Utils;
using MineTro.Utils.Logging;
using MineTro.Search;
using Application = System.Windows.Application;
using RibbonWindow = DevComponents.WpfRibbon.RibbonWindow;
using MineTro.Wpf.Controls;
using Path = System.IO.Path;
using Settings = MineTro.Gui.Settings;

namespace MineTro.MainApplication
{
    /// <summary>
    /// Our main application window
    /// </summary>
    public partial class DocumentWindow : RibbonWindow, IApplicationContext, ISelectionService, IColorSetProvider, IFontSetProvider, IPluginHost, IUIProvider, ISearchResultNavigator, INotifyPropertyChanged
    {

        #region private members

        /// <summary>
        /// Routes the parameter in order: an existing file path opens at once, and a converter is
        /// replaced by its first extension. Any remaining string is only a hint for the dialog: a
        /// leading dot preselects a filter, and an existing directory becomes the start folder.
        /// </summary>
        private void ExecuteOpenFile(object parameter, ExecutedRoutedEventArgs e)
        {
            // Handle toolbar opening
            string f = e.Parameter as string;

            if (!string.IsNullOrEmpty(f) && File.Exists(f))
            {
                OpenFile(f, false);
                return;
            }

            // Handle other open types
            else if (e.Parameter is IFileConverter)
            {
                // Uses the converter's first extension as the hint for preselecting the dialog
                // filter.
                f = (e.Parameter as IFileConverter).FileExtensions.First();
            }

            if (!string.IsNullOrEmpty(f) && File.Exists(f))
            {
                OpenFile(f, false);
                return;
            }

            var openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = OpenFileFilter
            };

            if (f != null && f.StartsWith("."))
            {
                openFileDialog.FilterIndex = GetFilterIndex(OpenFileFilter, f);
            }
            if (f != null && Directory.Exists(f))
            {
                openFileDialog.InitialDirectory = f;
            }

            openFileDialog.Multiselect = false;

            // Passing this window as owner makes the Windows Forms dialog modal over it; any
            // result but OK returns without opening anything.
            if (openFileDialog.ShowDialog(this.ToWin32Window()) != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            OpenFile(openFileDialog.FileName, false);
        }

        /// <summary>
        /// Returns null without touching the view for an empty or missing path. The finally block
        /// refreshes the zoom value and hides the startup panel even when OpenDocument throws, and
        /// the exception still reaches the caller.
        /// </summary>
        private DocumentManager OpenDocumentFile(string f, bool isTemplateMode = false, bool isRecoveryMode = false)
        {
            if (string.IsNullOrEmpty(f))
                return null;
            if (!File.Exists(f))
                return null;

            try
            {
                return DocumentManager.OpenDocument(f, isTemplateMode, isRecoveryMode);
            }
            finally
            {
                UpdateZoomValue();
                _startupPanelPresenter.Hide(1, null);
            }
        }

        /// <summary>
        /// Import needs an open document and no theme editor. An available converter then enables
        /// the command even in viewer mode; any other parameter is disabled only in viewer mode.
        /// </summary>
        private void CanExecuteImport(object parameter, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (DocumentManager.Document != null) && !IsThemeEditorVisible;
            if (e.CanExecute == false)
                return;

            var fileConverter = e.Parameter as IFileConverter;
            if (fileConverter != null)
            {
                if (fileConverter.IsAvailable)
                {
                    e.CanExecute = true;
                    return;
                }
            }

            if (Context.Instance.IsViewer)
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// A converter becomes its first extension, and other strings pass through unchanged, so
        /// the keys "SaveAs" and "SaveAsMineTroTemplate" reach SaveWithDialog as they are.
        /// </summary>
        private void ExecuteExport(object parameter, ExecutedRoutedEventArgs e)
        {
            string f = e.Parameter as string;
            if (e.Parameter is IFileConverter)
            {
                f = (e.Parameter as IFileConverter).FileExtensions.First();
            }

            SaveWithDialog(f);
        }

        /// <summary>
        /// A filter string holds description|pattern pairs, and Skip(2) drops the first pair before
        /// searching. The first matching entry's index is halved to get its pair, plus one for the
        /// 1-based FilterIndex and one for the skipped pair. For "All|*.a;*.b|A|*.a|B|*.b" and
        /// ".b", a match on "*.b" at index 3 gives 3/2+1+1 = 3. Returns -1 when nothing matches.
        /// </summary>
        private int GetFilterIndex(string fileTypeFilter, string extension)
        {
            var matcher = new FilterSuffixMatcher { Suffix = extension.TrimStart('.') };
            string[] fileExtFilters = fileTypeFilter.Split('|').Skip(2).ToArray();
            string filterExt = fileExtFilters.FirstOrDefault(matcher.MatchesSuffix);
            if (filterExt != null)
            {
                int index = fileExtFilters.IndexOf(filterExt);
                return ((index / 2) + (1) + (1));
            }
            return -1;
        }

        /// <summary>
        /// Always shows the dialog, with no filter preselected and the default start folder.
        /// </summary>
        private bool SaveDocument()
        {
            return SaveWithDialog(null);
        }

        private bool SaveWithDialog(string file)
        {
            // The "SaveAs" key uploads instead of saving locally and always returns false,
            // whatever the upload does.
            if (file == "SaveAs")
            {
                UploadToConnect();
                return false;
            }

            var sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.DefaultExt = StringTable.LookupString(36864);
            sfd.Filter = SaveFileFilter;

            // Only extension hints start with a dot, so the template key never changes the filter.
            if (file != null && file.StartsWith("."))
            {
                sfd.FilterIndex = GetFilterIndex(SaveFileFilter, file);
            }

            sfd.OverwritePrompt = true;
            // Suggests a name built from the first map's root topic; this may be null or empty.
            sfd.FileName = GetDefaultFileName(Document as Data.Document);
            if (file == "SaveAsMineTroTemplate")
            {
                // The template folder is created if needed before it is used as the dialog's start
                // folder.
                if (!Directory.Exists(MineTro5UserTemplateDirectory))
                    Directory.CreateDirectory(MineTro5UserTemplateDirectory);
                sfd.InitialDirectory = MineTro5UserTemplateDirectory;
            }
            if (sfd.ShowDialog(this.ToWin32Window()) != System.Windows.Forms.DialogResult.OK)
            {
                return false;
            }
            // The chosen path replaces the hint or key, so SaveToFile always gets a real path.
            bool asTemplate = file == "SaveAsMineTroTemplate";
            file = sfd.FileName;

            // Make sure the maps have thumbnails before saving.
            UpdateMapThumbnails();

            return SaveToFile(file, asTemplate);
        }

        /// <summary>
        /// Renders thumbnails for maps without a view and thumbnail data,
        /// and refreshes the thumbnail of the selected map.
        /// </summary>
        private void UpdateMapThumbnails()
        {
            // Each map is handled in one of four ways. A map with no view but thumbnail data is
            // skipped. A map with no view and no data is rendered off screen to PNG. A map with a
            // view that is not selected is skipped, with a warning if it has no data. Only the
            // selected map refreshes its thumbnail from its live view. Failures are logged per
            // map, so one bad map does not stop the rest.
            ProgressBarWindow createdUi = null;
            foreach (Map map in Document.Maps)
            {
                try
                {
                    if (!_documentView.HasView(map) && map.ThumbnailImageData != null)
                    {
                        continue;
                    }

                    // Draw on demand
                    if (!_documentView.HasView(map))
                    {
                        // The progress window is created once, only when the first off-screen
                        // render is needed, and stays open for later renders.
                        if (createdUi == null)
                        {
                            createdUi = new ProgressBarWindow() {Owner = this};
                            createdUi.CancelButton.Visibility = Visibility.Collapsed;
                            createdUi.ProgressBar.IsIndeterminate = true;
                            createdUi.StatusText = LocalizeStringExtension.Localize(StringTable.LookupString(37561));
                            createdUi.Show();
                        }

                        // render the map
                        using (var stream = new MemoryStream())
                        {
                            // The last two arguments are the same margin and padding values that
                            // ExportMapAsPng uses.
                            MapRenderer.RenderMapToPng(map, stream, true, 1024d, 96d, 20d);

                            map.ThumbnailImageData = stream.GetBuffer();
                        }
                    }
                    else if (_documentView.SelectedMap != map)
                    {
                        if (map.ThumbnailImageData == null)
                            Logger.Shared.Log(LogSeverity.Warning, "Thumbnail has no data hard update!");
                        continue;
                    }
                    else
                    {
                        // update thumbnail
                        var mapview = _documentView.GetOrCreateView(map);
                        mapview.UpdateThumbnailImage();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Shared.Log(LogSeverity.Warning, "Remove Outdated thumbnail data", ex);
                }
            }
            // The progress window exists only if at least one map was rendered.
            if (createdUi != null)
                createdUi.Close();
        }

        /// <summary>
        /// The path's extension is matched against the export converters, and the first matching
        /// converter wins. If that converter is unavailable the method returns false without
        /// saving. Otherwise a native save follows, which viewer mode refuses. IO and access errors
        /// are shown to the user and return false; other exceptions propagate.
        /// </summary>
        private bool SaveToFile(string file, bool asTemplate)
        {
            var filter = new ExtensionFilterState();
            filter.Name = Path.GetExtension(file);

            try
            {
                foreach (IFileConverter converter in exportConverters)
                {
                    if (converter.FileExtensions.Any(filter.MatchesName))
                    {
                        if (!converter.IsAvailable)
                            return false;
                        ExportWithConverter(converter, file);
                        return true;
                    }
                }

                if (Context.Instance.IsViewer)
                    return false;

                var includePropertiesDialog = asTemplate;

                // Cancelling the properties dialog cancels the whole save.
                if (includePropertiesDialog && !ShowDocumentProperties())
                    return false;

                // A template copy leaves the document, its autosave and the plug-ins alone.
                if (includePropertiesDialog)
                    DocumentManager.SaveDocument(file, true);
                else if (!SaveUserDocument(file))
                    return false;

                if (includePropertiesDialog)
                {
                    // Reloads the template gallery so the saved template shows in the application
                    // menu.
                    applicationMenu.ReloadTemplateGallery();
                }
            }
            catch (IOException ex)
            {
                ShowSaveError(ex, file);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                ShowSaveError(ex, file);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Pre-fills the dialog from the document, joining the tags with a separator string. On OK
        /// all three values are written inside one undo group, so a single undo reverts them
        /// together. Tags are split on commas, empty entries are dropped, and each tag is
        /// normalized. Returns false on cancel or close.
        /// </summary>
        private bool ShowDocumentProperties()
        {
            var doc = Document as Data.Document;
            var dlg = new DocumentPropertiesWindow()
                          {
                              DocumentTitle = doc.GetDocumentTitle(),
                              Description = doc.Description,
                              Tags = doc.Tags.IsEmpty() ? null : string.Join(StringTable.LookupString(38179), doc.Tags),
                              Owner = this,
                              Icon = Icon
                          };
            var result = dlg.ShowDialog();
            if (result.HasValue &&
                result.Value)
            {
                using (var undoGroup = UndoManager.BeginGroup(doc))
                {
                    doc.Title = dlg.DocumentTitle;
                    doc.Description = dlg.Description;
                    doc.Tags = dlg.Tags.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries).Select(NormalizeTag).ToArray();
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first line of the root topic as a filename or null if there is no root node text.
        /// </summary>
        /// <returns></returns>
        private string GetDefaultFileName(Document doc)
        {
            if (doc == null)
                return null;
            if (doc.Maps.IsEmpty())
                return null;
            var node = doc.Maps[0].RootTopic;
            if (node == null)
                return null;
            if (node.Topic == null)
                return null;
            var fileName = node.Topic.PlainText;

            if (fileName.Length > 55)
                fileName = fileName.Substring(0, 55);

            fileName = fileName.Replace('\n', ' ');
            fileName = string.Concat(fileName.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries));
            fileName = fileName.Trim();
            return fileName;
        }

        /// <summary>
        /// The file is created or truncated before the selected map is checked, so with no selected
        /// map an empty file is left behind. NaN takes the slot where thumbnail rendering passes
        /// 1024.
        /// </summary>
        private void ExportMapAsPng(string file)
        {
            using (var stream = File.Create(file))
            {
                var map = DocumentManager.SelectedMap;
                if (map != null)
                {
                    var margin = 96d;
                    var padding = 20d;
                    MapRenderer.RenderMapToPng(map, stream, true, Double.NaN, margin, padding);
                }
            }
        }

        /// <summary>
        /// Document commands are disabled in viewer mode, while the theme editor is open, or with
        /// no document.
        /// </summary>
        private void CanExecuteDocumentCommand(object parameter, CanExecuteRoutedEventArgs e)
        {
            if (Context.Instance.IsViewer || IsThemeEditorVisible)
                e.CanExecute = false;
            else
                e.CanExecute = (DocumentManager.Document != null);
        }

        /// <summary>
        /// The default command runs the interactive save.
        /// </summary>
        private void ExecuteDefaultCommand(object parameter, ExecutedRoutedEventArgs e)
        {
            SaveDocumentInteractive();
        }

        #endregion

        #region interface IDocumentDisplay

        public DocumentManager DocumentManager
        {
            get { return documentManager; }
            private set { documentManager = value; }
        }

        internal string CurrentFilePath
        {
            get { return DocumentManager.DocumentFilePath; }
        }
        #endregion

        #region static

        internal static IEnumerable<DocumentWindow> OpenWindows
        {
            get
            {
                return openWindows;
            }
        }

        /// <summary>
        /// Besides setting the field, the setter makes this the application's main window and
        /// registers its document as the search filter under a localized name, so search always
        /// follows the active window. The document is cast with "as", so the filter is null if the
        /// document is not an IFilter.
        /// </summary>
        internal static DocumentWindow ActiveWindow
        {
            get
            {
                return activeWindow;
            }
            set
            {
                activeWindow = value;
                Application.Current.MainWindow = value;

                // Register the Document search by the active DocumentWindow
                Find.FindManager.Register(LocalizeStringExtension.Localize(StringTable.LookupString(38190)), activeWindow.Document as MineTro.Search.IFilter);
                Find.FindManager.Navigator.Register(activeWindow);
            }
        }

        /// <summary>
        /// Brings forward the first open window whose document id matches the file. A false result
        /// tells the caller that no window has it open.
        /// </summary>
        public static bool ActiveDocumentWindowOfFile(string file)
        {
            var matcher = new DocumentIdMatcher { DocumentId = file };
            var window = OpenWindows.FirstOrDefault(matcher.MatchesDocumentId);
            if (window != null)
            {
                window.Activate();
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Runs on every activation. The taskbar block runs once, on the first activation. The
        /// initialized block runs once in this order: register converters, initialize plugins, then
        /// assign converters to menus. A plugin that throws is logged, and the remaining plugins
        /// still initialize. Work after render and the startup panel at ContextIdle are queued to
        /// run later. KeyBind runs on each activation.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            ActiveWindow = this;
            if (firstActivation == true)
            {
                firstActivation = false;
                AppMain.RefreshTaskbarJumpList();

                Dispatcher.BeginInvoke(new Action(UpdateTaskbarAfterActivation), DispatcherPriority.Normal);
            }

            // To be executed only once, after the window has appeared.
            if (!initialized)
            {

                initialized = true;

                RegisterConverters();

                // Raise initializeds for all plugins
                foreach (var p in PluginManager.Shared.EnabledPlugins)
                {
                    try
                    {
                        p.Initialize(this);
                    }
                    catch (Exception ex)
                    {
                        Logger.Shared.Log(LogSeverity.Warning,
                            "A plugin threw an exception while initializing; you might not be able to use it: {0}.",
                            p.PluginDescription, ex);
                    }
                }

                AssignConvertersToMenu();

                Dispatcher.BeginInvoke(new Action(InitializeAfterRender), DispatcherPriority.Render);

                // Show the startup panel
                if (Settings.Shared.ShowStartupPanel)
                {
                    Dispatcher.BeginInvoke(new Action(ShowStartupPanel), DispatcherPriority.ContextIdle);
                }

                RestoreSidePanelState();
            }
            KeyBind();
        }

        /// <summary>
        /// Starts a one-shot timer: the due time is ms and the period is 0, so the callback fires
        /// once on a thread-pool thread. The scheduler keeps the timer referenced.
        /// </summary>
        private void StartDelayedCallback(int ms)
        {
            var scheduler = new GcScheduler();
            scheduler.Owner = this;
            scheduler.Timer = null;
            scheduler.Timer = new System.Threading.Timer(new TimerCallback(scheduler.OnTimerElapsed), null, ms, 0);
        }

        private void ExecuteFormatCommand(object parameter, ExecutedRoutedEventArgs e)
        {
            ShowFormatPanel(null);
        }


        #region FormatPanelRelated Stuff

        /// <summary>
        /// Target selects the initial tab of the panel; the format command passes null.
        /// </summary>
        internal void ShowFormatPanel(string Target)
        {
            FormatShape ff = new FormatShape(this);
            ff.SelectTab(Target);

            ShowToolWindow(ff, this, LocalizeStringExtension.Localize(StringTable.LookupString(38341)));
        }

        internal void ShowDefaultFormatPanel()
        {
            ShowFormatPanel(StringTable.LookupString(38357));
        }

        /// <summary>
        /// Only one floating tool window exists at a time. A replacement opens where the old one
        /// stood, while a first window opens centred on its owner. Command bindings are added so
        /// commands work while the non-modal window has focus.
        /// </summary>
        void ShowToolWindow(UIElement element, Window owner, string title)
        {
            // Store window placement to reposition the window when showing it
            double windowLeft = 0;
            double windowTop = 0;
            bool replacingWindow = false;
            if (floatingWindow != null)
            {
                windowLeft = floatingWindow.Left;
                windowTop = floatingWindow.Top;
                replacingWindow = true;
                CloseToolWindow();
            }

            // Create a dialog to show the Format options
            floatingWindow = new Window
                         {
                             ShowInTaskbar = false,
                             WindowStyle = WindowStyle.ToolWindow,
                             Content = element,
                             Owner = owner,
                             ResizeMode = ResizeMode.NoResize,
                             Title = title
                         };
            if (replacingWindow)
            {
                floatingWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                floatingWindow.Left = windowLeft;
                floatingWindow.Top = windowTop;
            }
            else
            {
                floatingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            floatingWindow.SizeToContent = SizeToContent.WidthAndHeight;

            RegisterCommandBindings(floatingWindow);

            // Show the dialog in non-modal style.
            floatingWindow.Show();
        }

        /// <summary>
        /// Does nothing when no window is open. Clearing the field makes the next ShowToolWindow
        /// treat its window as new and centre it.
        /// </summary>
        void CloseToolWindow()
        {
            if (floatingWindow == null)
                return;

            floatingWindow.Close();
            floatingWindow = null;
        }

        /// <summary>
        /// First collects the commands already bound on the window. It then reflects over the
        /// static properties of five command classes and invokes each getter with no target, since
        /// they are static. Only properties whose declared type implements ICommand qualify, null
        /// values are logged, and duplicates are dropped. Each command not yet bound gets a binding
        /// routed to the helper's handlers.
        /// </summary>
        private void RegisterCommandBindings(Window window)
        {
            var helper = new CommandBindingHelper();
            helper.Window = window;

            var boundCommands = new List<ICommand>();
            foreach (CommandBinding binding in helper.Window.CommandBindings)
            {
                if (boundCommands.Contains(binding.Command))
                    continue;
                boundCommands.Add(binding.Command);
            }

            var commands = new List<ICommand>();
            var commandTypes = new[] { typeof(ApplicationCommands), typeof(NavigationCommands), typeof(DataCommands), typeof(GuiCommands), typeof(CommandPreview) };
            foreach (var commandType in commandTypes)
            {
                foreach (PropertyInfo property in commandType.GetProperties())
                {
                    if (property.PropertyType.GetInterfaces().Contains(typeof(ICommand)))
                    {
                        MethodInfo getter = property.GetGetMethod();
                        var command = getter.Invoke(null, null) as ICommand;
                        if (command == null)
                        {
                            Logger.Shared.Log(LogSeverity.Info, StringTable.LookupString(38227), StringTable.LookupString(38258), property.ReflectedType.FullName, property.Name);
                        }
                        else if (!commands.Contains(command))
                        {
                            commands.Add(command);
                        }
                    }
                }
            }

            var bindings = new List<CommandBinding>();
            foreach (ICommand command in commands)
            {
                if (boundCommands.Contains(command))
                {
                    Logger.Shared.Log(LogSeverity.Debug, StringTable.LookupString(38275), command);
                }
                else
                {
                    bindings.Add(new CommandBinding(command, helper.ExecuteCommand, helper.QueryCommand));
                }
            }
            helper.Window.CommandBindings.AddRange(bindings);
        }

        #endregion

        private void ShowFeedback(object sender, RoutedEventArgs e)
        {
            Feedback.ShowFeedbackWindow();
        }

        /// <summary>
        /// Loads the embedded sample map from resources, hides the startup panel, and starts a
        /// presentation.
        /// </summary>
        internal void OpenSampleAndPresent()
        {
            if (!CloseShownDocument())
                return;
            using (MemoryStream stream = new MemoryStream(MineTro.MainApplication.Properties.Resources.MineTro5))
            {
                DocumentManager.OpenDocument(stream);
                _startupPanelPresenter.Hide(1, null);
                UpdateZoomValue();
                PresentationCommands.StartPresentation.Execute(null, null);
            }
        }

        /// <summary>
        /// Persists the asset cache and remembers the maximized state before the window is removed
        /// from openWindows. Closing the last open window exits the application with code 0.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            AssetCache.Shared.Persist();

            Settings.Shared.MainWindowMaximized = this.WindowState == System.Windows.WindowState.Maximized;

            StopTimers();

            if (documentManager is ICallback)
                ((ICallback)documentManager).OnClosed();

            openWindows.Remove(this);
            Find.FindManager.Navigator.Unregister(this);
            if (openWindows.IsEmpty())
            {
                (Application.Current as MineTro.MainApplication.App).ExitMineTro(0);
            }
            base.OnClosed(e);
        }


        public IEnumerable<IMap> SelectedMaps
        {
            // Returns a new enumerator owned by this window on every get.
            get { return new MapEnumerator(-2) { Owner = this }; }
        }

        /// <summary>
        /// Subscribers are attached to selectedMapsChangedHandler, so they are raised whenever that delegate is
        /// raised.
        /// </summary>
        public event EventHandler SelectedMapsChanged
        {
            add { selectedMapsChangedHandler += value; }
            remove { selectedMapsChangedHandler -= value; }
        }

        /// <summary>
        /// When the theme editor is visible and its map view exists, its selection comes first.
        /// Otherwise the current map view's selection is returned, or an empty array when there is
        /// no current view.
        /// </summary>
        public IEnumerable<ITopicNode> SelectedTopicNodes
        {
            get
            {
                if (IsThemeEditorVisible && themeEditorMapView != null)
                {
                    return themeEditorMapView.SelectedNodes.Cast<ITopicNode>();
                }
                if (CurrentMapView == null)
                {
                    return new ITopicNode[0];
                }
                return CurrentMapView.SelectedNodes.Cast<ITopicNode>();
            }
        }

        public event EventHandler SelectedTopicNodesChanged
        {
            add { selectedTopicNodesChangedHandler += value; }
            remove { selectedTopicNodesChangedHandler -= value; }
        }

        /// <summary>
        /// Clears the selection first, then selects each node that is not null and not hidden.
        /// Nodes are cast to the concrete TopicNode, so another implementation throws. That error
        /// is logged, and the selection stays as far as it got.
        /// </summary>
        public void Select(IEnumerable<ITopicNode> nodes)
        {
            try
            {
                // Topics are selected on their own map, which is shown first.
                var first = nodes.OfType<MineTro.Data.TopicNode>().FirstOrDefault();
                if (first != null)
                    Select(first.Map);
                if (CurrentMapView == null)
                    return;
                CurrentMapView.ClearSelection();

                foreach (ITopicNode node in nodes)
                {
                    if (node != null)
                    {
                        MineTro.Data.TopicNode tn = (MineTro.Data.TopicNode)node;
                        if (tn.IsHidden == false)
                            tn.IsSelected = true;
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Shared.Log(LogSeverity.Warning, "Select Topics by Interface did not succeed.", e);
            }
        }

        /// <summary>
        /// A map from another document is ignored. A null map, or one that is not a Data.Map, sets
        /// the selected map to null.
        /// </summary>
        public void Select(IMap map)
        {
            if (map != null && map.Document != null && map.Document != this.Document)
                return;

            this.DocumentManager.SelectedMap = map as MineTro.Data.Map;
            // The document view shows the selected map.
            if (map is MineTro.Data.Map)
                _documentView.SelectedMap = (MineTro.Data.Map)map;
        }
        /// <summary>
        /// Forwards to the shared plugin manager's enabled plugins.
        /// </summary>
        public IEnumerable<IPlugin> EnabledPlugins
        {
            get { return PluginManager.Shared.EnabledPlugins; }
        }
    }
}
