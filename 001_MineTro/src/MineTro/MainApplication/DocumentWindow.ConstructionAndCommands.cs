/*
 * The document window's construction and the members its other parts call: the window is built
 * with its lists and document manager before the view loads, registers every file converter of the
 * program, hands search hits to the map or to the side panels that can show them, follows the
 * shown map for the colour and font sets, and runs the presentation commands through the document
 * view's navigator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Artefact.Animation;
using MineTro.Data;
using MineTro.DocumentMetadata;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using MineTro.Gui;
using MineTro.Gui.Presentation;
using MineTro.Gui.View;
using MineTro.MainApplication.ImportExport;
using MineTro.MainApplication.MapGallery;
using MineTro.Search;
using MineTro.Utils;
using MineTro.Utils.Logging;
using MineTro.Wpf;
using PresentationSlide = MineTro.Data.PresentationSlide;

namespace MineTro.MainApplication
{
    public partial class DocumentWindow
    {
        private Map shownMap;
        private MapView shownMapView;
        private WindowState windowStateBeforeFullscreen;
        private DispatcherTimer documentAutoSaveTimer;
        private string autoSaveFilePath;
        private static bool hasCheckedForUpdates;

        static DocumentWindow()
        {
            IsPresentationModeProperty = DependencyProperty.Register("IsPresentationMode", typeof(bool), typeof(DocumentWindow),
                new PropertyMetadata(false, OnIsPresentationModeChanged));
            openWindows = new List<DocumentWindow>();
            firstActivation = true;
        }

        /// <summary>
        /// The lists and the document manager exist before the view loads, since the ribbon tabs
        /// read the window's commands while they are built.
        /// </summary>
        public DocumentWindow()
        {
            commandsByArea = new Dictionary<UIArea, List<IGuiCommand>>();
            importConverters = new List<IFileConverter>();
            exportConverters = new List<IFileConverter>();
            sidePanels = new List<ISidePanel>();
            DocumentManager = new DocumentManager();

            InitializeComponent();
            openWindows.Add(this);

            if (Settings.Shared.MainWindowMaximized)
                WindowState = WindowState.Maximized;

            DocumentManager.DocumentChanged += (sender, e) => ShowDocument();
            _documentView.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(OnDocumentViewSelectionChanged));
            _documentView.MapViewCreated += (sender, e) => BindMapViewCommands((MapView)sender);
            // The model asks the plug-in host for the enabled plug-ins (a drop on a topic goes to them).
            BaseObject.SetPluginHost(this);
            AddHandler(TopicNodeVisual.InitializeTopicNodeVisualEvent, new RoutedEventHandler((sender, e) => OnInitializeTopicNodeVisual((ITopicNodeVisual)e.OriginalSource)));
            Activated += (sender, e) => OnIsContextActiveChanged();
            Deactivated += (sender, e) => OnIsContextActiveChanged();

            BindCommands();
            BindPresentationCommands();
            BindThemeCommands();
            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, (sender, e) => new DocumentWindow().Show()));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, ExecuteOpenFile, CanExecuteImport));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, ExecuteDefaultCommand, CanExecuteDocumentCommand));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, ExecuteExport, CanExecuteDocumentCommand));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (sender, e) => Close()));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, ExecutePrint, CanExecuteDocumentCommand));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Find, (sender, e) => Find.FindManager.ShowFindWindow(false)));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Replace, (sender, e) => Find.FindManager.ShowFindWindow(true)));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Properties, ExecuteFormatCommand, CanExecuteDocumentCommand));
            CommandBindings.Add(new CommandBinding(NMApplicationCommands.OpenTemplateCommand, (sender, e) => OpenDocumentInfo(e.Parameter as documentinfo)));

            ShowDocument();
        }

        /// <summary>
        /// Shows the manager's document and tells the plug-ins it has loaded.
        /// </summary>
        private void ShowDocument()
        {
            _documentView.Document = DocumentManager.Document;
            OnShownMapChanged();
            RaiseDocumentLoaded(DocumentManager.Document);

            // Find searches the document that the active window shows.
            if (ActiveWindow == this)
                ActiveWindow = this;
        }

        private void OnDocumentViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the document view's map tabs; selections inside a map bubble here too.
            if (e.OriginalSource is TabControl && e.AddedItems.OfType<TabItem>().Any(tab => tab.Tag is Map))
                OnShownMapChanged();
        }

        /// <summary>
        /// Follows the shown map: its selection, colour set and font set become the window's.
        /// </summary>
        private void OnShownMapChanged()
        {
            if (shownMap != null)
            {
                shownMap.ColorSetChanged -= OnShownMapColorSetChanged;
                shownMap.FontSetChanged -= OnShownMapFontSetChanged;
            }
            if (shownMapView != null)
                shownMapView.SelectedNodesChanged -= MapView_SelectedNodesChanged;

            shownMap = _documentView.SelectedMap;
            shownMapView = _documentView.SelectedView;
            if (shownMap != null)
            {
                shownMap.ColorSetChanged += OnShownMapColorSetChanged;
                shownMap.FontSetChanged += OnShownMapFontSetChanged;
            }
            if (shownMapView != null)
                shownMapView.SelectedNodesChanged += MapView_SelectedNodesChanged;

            selectedMapsChangedHandler.RaiseEvent(this, EventArgs.Empty);
            selectedTopicNodesChangedHandler.RaiseEvent(this, EventArgs.Empty);
            OnShownMapColorSetChanged(this, EventArgs.Empty);
            OnShownMapFontSetChanged(this, EventArgs.Empty);
        }

        private void MapView_SelectedNodesChanged(object sender, EventArgs e)
        {
            selectedTopicNodesChangedHandler.RaiseEvent(this, e);
        }

        private void OnShownMapColorSetChanged(object sender, EventArgs e)
        {
            ColorSetChanged.RaiseEvent(this, EventArgs.Empty);
        }

        private void OnShownMapFontSetChanged(object sender, EventArgs e)
        {
            FontSetChanged.RaiseEvent(this, EventArgs.Empty);
        }

        private MapView CurrentMapView
        {
            get { return _documentView == null ? null : _documentView.SelectedView; }
        }

        /// <summary>
        /// The view of the map being worked on.
        /// </summary>
        private MapView MapView
        {
            get { return CurrentMapView; }
        }

        /// <summary>
        /// The colour set of the map being worked on.
        /// </summary>
        public ColorSet ColorSet
        {
            get
            {
                var map = SelectedMaps.FirstOrDefault() as Map;
                return map == null ? null : map.ColorSet;
            }
        }

        public event EventHandler ColorSetChanged;

        public FontSet FontSet
        {
            get
            {
                var map = SelectedMaps.FirstOrDefault() as Map;
                return map == null ? null : map.FontSet;
            }
        }

        public event EventHandler FontSetChanged;

        public ITopicNodeVisual GetTopicNodeVisual(ITopicNode node)
        {
            return CurrentMapView == null ? null : CurrentMapView.GetTopicNodeVisual(node);
        }

        /// <summary>
        /// Closing asks to save a changed document; plug-ins hear of the close once it goes ahead.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !CloseShownDocument();
            if (!e.Cancel)
                OnContextClosed();
            base.OnClosing(e);
        }

        /// <summary>
        /// Before the window closes or replaces its document: asks to save it when it has changes,
        /// then deletes its autosave and tells the plug-ins it has closed. False when the user cancels.
        /// </summary>
        private bool CloseShownDocument()
        {
            var args = new DocumentClosingEventArgs(Document);
            HandleDocumentClosing(args);
            if (args.Cancel)
                return false;
            DeleteAutoSave(AutoSaveFilePath);
            RaiseDocumentClosed(Document);
            return true;
        }

        private void ExecutePrint(object sender, ExecutedRoutedEventArgs e)
        {
            printDialog = new MineTro.Gui.Printing.PrintDialog(DocumentManager.Document) { Owner = this };
            printDialog.SetDocumentFullPath(CurrentFilePath);
            printDialog.ShowDialog();
            printDialog = null;
        }

        #region Converters

        /// <summary>
        /// Registers the program's own file converters; the plug-ins add theirs afterwards.
        /// </summary>
        private void RegisterConverters()
        {
            RegisterImportConverter(new PlaintextImport());
            RegisterImportConverter(new ProFeatureExport());
            RegisterImportConverter(new RubyFileConverter());
            RegisterExportConverter(new PlaintextExport());
            RegisterExportConverter(new OpmlExport());
            RegisterExportConverter(new WordExport());
            RegisterExportConverter(new PNGExport());
            RegisterExportConverter(new PdfFileConverter());
        }

        /// <summary>
        /// The application menu lists the converters of both kinds that can run.
        /// </summary>
        private void AssignConvertersToMenu()
        {
            applicationMenu.Importers = importConverters.Where(IsImporterAvailable).ToArray();
            applicationMenu.Exporters = exportConverters.Where(IsExporterAvailable).ToArray();
        }

        private bool IsImporterAvailable(IFileConverter converter)
        {
            return converter.IsAvailable;
        }

        private bool IsExporterAvailable(IFileConverter converter)
        {
            return converter.IsAvailable;
        }

        #endregion

        #region Search results

        public bool CanNavigateTo(SearchResultDescriptor obj)
        {
            if (obj.SearchCategory == SearchCategory.Topic)
            {
                var locator = new TopicLocator { Topic = obj.SourceObject as Topic };
                var document = Document as Document;
                return locator.Topic != null && document != null && document.Maps.Any(locator.HasTopic);
            }
            return SidePanelNavigators.Any(navigator => navigator.CanNavigateTo(obj));
        }

        /// <summary>
        /// A hit in a topic's text is shown on the map; any other hit goes to the side panel that
        /// can show it, such as the notes panel for a hit in a topic's notes.
        /// </summary>
        public void NavigateTo(SearchResultDescriptor obj)
        {
            if (obj.SearchCategory == SearchCategory.Topic)
            {
                new SearchResultNavigation { Owner = this, Descriptor = obj }.Navigate();
                return;
            }
            var navigator = SidePanelNavigators.FirstOrDefault(n => n.CanNavigateTo(obj));
            if (navigator != null)
                navigator.NavigateTo(obj);
        }

        private IEnumerable<ISearchResultNavigator> SidePanelNavigators
        {
            get { return sidePanels.OfType<SidePanel>().Select(panel => panel.Content).OfType<ISearchResultNavigator>(); }
        }

        private void NavigateToSearchResult(SearchResultDescriptor descriptor)
        {
            var locator = new TopicLocator { Topic = (Topic)descriptor.SourceObject };
            Map map = ((Document)Document).Maps.First(locator.HasTopic);
            TopicNode node = map.RootTopic.AllTopicNodesIncludingSelf.First(locator.MatchesTopic);
            FocusOnTopic(node);
        }

        #endregion

        #region Side panels and start panel

        private void OnActivateSidePanelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var panel = e.Parameter as SidePanel;
            SelectSidePanelButton(panel);
            Dispatcher.BeginInvoke(new Action(new SidePanelActivator { Panel = panel }.FocusContent), DispatcherPriority.Input);
        }

        private void OnActivateSidePanelCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is SidePanel && sidePanels.Contains((SidePanel)e.Parameter);
        }

        /// <summary>
        /// Once the panel's width has been animated, its content follows the panel's width again.
        /// </summary>
        private void OnSidePanelWidthAnimationComplete(EaseObject easeObject, double percent)
        {
            SetSidePanelWidth(double.NaN);
        }

        private void ShowStartupPanel()
        {
            if (!DocumentManager.IsDefaultDocument)
                return;
            var panel = new GetStartedPanel();
            panel.CloseClicked += (sender, e) => _startupPanelPresenter.Hide(1);
            _startupPanelPresenter.Child = panel;
            _startupPanelPresenter.Show(0, 1);
        }

        /// <summary>
        /// Starts a new blank document in the window.
        /// </summary>
        private void NewBlankDocument()
        {
            if (!CloseShownDocument())
                return;
            DocumentManager.Document = DocumentManager.CreateBlankDocument();
            DocumentManager.DocumentFilePath = null;
            DocumentManager.CustomName = null;
            RaiseDocumentCreated(DocumentManager.Document);
            _startupPanelPresenter.Hide(1);
        }

        #endregion

        #region Theme editor

        private bool CanCloseThemeEditor()
        {
            return ConfirmLeaveThemeEditor();
        }

        private void OnThemeEditorCloseTimeout(Timeout timeout)
        {
            LeaveThemeEditor();
        }

        private string DefaultThemeId
        {
            get { return Settings.Shared.CustomDefaultThemeId; }
            set { Settings.Shared.CustomDefaultThemeId = value; }
        }

        /// <summary>
        /// Reloads the themes of the theme store, so lists built from it show the changed theme.
        /// </summary>
        private void RefreshThemes()
        {
            themeEditorUpdatedHandler.RaiseEvent(this, EventArgs.Empty);
        }

        public static string SpecialImageNewNewDocument
        {
            get { return "pack://application:,,,/MineTro;component/Resources/NewFromExisting.png"; }
        }

        public static string SpecialImageBlankDocument
        {
            get { return "pack://application:,,,/MineTro;component/Resources/NewBlank.png"; }
        }

        #endregion

        #region Window state

        private bool IsFullscreen
        {
            get { return WindowStyle == WindowStyle.None && WindowState == WindowState.Maximized; }
            set
            {
                if (value == IsFullscreen)
                    return;
                if (value)
                {
                    windowStateBeforeFullscreen = WindowState;
                    WindowStyle = WindowStyle.None;
                    // A maximized window is maximized again so that it covers the taskbar.
                    WindowState = WindowState.Normal;
                    WindowState = WindowState.Maximized;
                }
                else
                {
                    WindowStyle = WindowStyle.SingleBorderWindow;
                    WindowState = windowStateBeforeFullscreen;
                }
            }
        }

        /// <summary>
        /// A window without border and title bar, keeping its place and size.
        /// </summary>
        private bool UseNonAeroFlatWindowStyle
        {
            get { return WindowStyle == WindowStyle.None && WindowState != WindowState.Maximized; }
            set
            {
                if (value)
                    WindowStyle = WindowStyle.None;
                else if (WindowState != WindowState.Maximized)
                    WindowStyle = WindowStyle.SingleBorderWindow;
            }
        }

        /// <summary>
        /// Keeps the display on while a presentation runs; the last window to ask lets it sleep
        /// again.
        /// </summary>
        private void KeepDisplayAwake()
        {
            if (displayRequestCount++ == 0)
                SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS | EXECUTION_STATE.ES_DISPLAY_REQUIRED | EXECUTION_STATE.ES_SYSTEM_REQUIRED);
        }

        private void AllowDisplaySleep()
        {
            if (displayRequestCount > 0 && --displayRequestCount == 0)
                SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS);
        }

        /// <summary>
        /// Hands the keyboard to the shown map, so its shortcuts work as soon as the window is
        /// active.
        /// </summary>
        private void KeyBind()
        {
            if (CurrentMapView != null && !IsThemeEditorVisible)
                CurrentMapView.SetFocusForMapView();
        }

        private void UpdateTaskbarAfterActivation()
        {
            if (!string.IsNullOrEmpty(CurrentFilePath))
                ShellIntegration.AddRecentDocument(CurrentFilePath);
        }

        /// <summary>
        /// Once the window has been drawn, the memory its start used is given back a little later,
        /// the autosave starts, and the first window of the start looks for updates silently when
        /// automatic updates are on.
        /// </summary>
        private void InitializeAfterRender()
        {
            StartDelayedCallback(5000);
            documentAutoSaveTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(NMPreferences.Instance.AutoSaveTime) };
            documentAutoSaveTimer.Tick += OnAutoSaveTimerTick;
            documentAutoSaveTimer.Start();
            if (!hasCheckedForUpdates && MineTro.GUI.WindowSettings.Shared.EnableAutomaticUpdates)
            {
                hasCheckedForUpdates = true;
                CheckForUpdates(true);
            }
        }

        private void StopTimers()
        {
            if (cursorIdleTimer != null)
                cursorIdleTimer.Stop();
            if (documentAutoSaveTimer != null)
                documentAutoSaveTimer.Stop();
            AllowDisplaySleep();
        }

        private void UpdateZoomValue()
        {
            if (CurrentMapView != null)
                GuiCommands.ZoomTo100.Execute(null, CurrentMapView.MapVisual);
        }

        private static string NormalizeTag(string tag)
        {
            return tag.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Opens files in the window's theme file format: their themes are imported once the
        /// windows are up.
        /// </summary>
        internal static void OpenDocumentsInBackground(string[] files)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => ImportThemes(files)), DispatcherPriority.Background);
        }

        #endregion

        #region Presentation

        private Document ShownDocument
        {
            get { return _documentView.Document; }
        }

        private IList<PresentationSlide> Slides
        {
            get { return ShownDocument == null ? new PresentationSlide[0] : (IList<PresentationSlide>)ShownDocument.PresentationSlides; }
        }

        private PresentationSlide CurrentSlide
        {
            get { return ShownDocument == null ? null : ShownDocument.View.CurrentPresentationSlide; }
        }

        /// <summary>
        /// The slide a presentation starts from when none is chosen: the first that is not hidden.
        /// </summary>
        private PresentationSlide FirstSlide
        {
            get { return Slides.FirstOrDefault(slide => !slide.IsHidden) ?? Slides.First(); }
        }

        /// <summary>
        /// Presents the map in the given mode, from the given slide when it presents slides.
        /// </summary>
        private void StartPresentation(PresentationMode mode, PresentationSlide firstSlide)
        {
            MapView view = CurrentMapView;
            view.PresentationMode = mode;
            view.IsPresentationMode = true;
            SetValue(IsPresentationModeProperty, true);
            if (mode == PresentationMode.Slides)
                _documentView.PresentationNavigator.ShowSlide(firstSlide);
            else
                _documentView.PresentationNavigator.CurrentPresentationNode = view.Map.RootTopic;
        }

        private bool CanStartPresentation
        {
            get { return !IsPresentationMode && !IsThemeEditorVisible && CurrentMapView != null; }
        }

        /// <summary>
        /// With no slides, a message offers the walkthrough instead.
        /// </summary>
        private void executePresentMode(object sender, ExecutedRoutedEventArgs e)
        {
            if (Slides.Count == 0)
            {
                var message = new NoSlidesMessage { Owner = this };
                message.StartWalkthroughClicked += (s, args) => StartPresentation(PresentationMode.Walkthrough, null);
                message.ShowDialog();
                return;
            }
            StartPresentation(PresentationMode.Slides, e.Parameter as PresentationSlide ?? FirstSlide);
        }

        private void canExecutePresentMode(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanStartPresentation;
        }

        private void executePresentModeFromSelectedSlide(object sender, ExecutedRoutedEventArgs e)
        {
            StartPresentation(PresentationMode.Slides, CurrentSlide ?? FirstSlide);
        }

        private void canExecutePresentModeFromSelectedSlide(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanStartPresentation && Slides.Count > 0;
        }

        private void executeStartWalkthrough(object sender, ExecutedRoutedEventArgs e)
        {
            StartPresentation(PresentationMode.Walkthrough, null);
        }

        private void canExecuteStartWalkthrough(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanStartPresentation;
        }

        private void executeActivatePresentationMode(object sender, ExecutedRoutedEventArgs e)
        {
            if (Slides.Count > 0)
                StartPresentation(PresentationMode.Slides, CurrentSlide ?? FirstSlide);
            else
                StartPresentation(PresentationMode.Walkthrough, null);
        }

        private void canExecuteActivatePresentationMode(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanStartPresentation;
        }

        private void executeExitPresentMode(object sender, ExecutedRoutedEventArgs e)
        {
            if (CurrentMapView != null)
            {
                CurrentMapView.IsPresentationMode = false;
                CurrentMapView.PresentationMode = PresentationMode.Edit;
            }
            SetValue(IsPresentationModeProperty, false);
        }

        private void canExecuteExitPresentMode(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsPresentationMode;
        }

        private void executeFullscreenMode(object sender, ExecutedRoutedEventArgs e)
        {
            ToggleFullscreen();
        }

        private void canExecuteFullscreenMode(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsPresentationMode;
            CommandTool.SetIsChecked(e, isChromeHidden);
        }

        /// <summary>
        /// Steps through the slides that are not hidden while presenting slides, and through the
        /// topics in reading order during a walkthrough, which opens the topic's parents and, when
        /// it collapses topics, closes the topics it leaves.
        /// </summary>
        private void Step(int direction)
        {
            MapView view = CurrentMapView;
            if (view.PresentationMode == PresentationMode.Slides)
            {
                _documentView.PresentationNavigator.ShowSlide(NextSlide(direction));
                return;
            }
            TopicNode current = _documentView.PresentationNavigator.CurrentPresentationNode;
            TopicNode next = NextTopic(view.Map, direction);
            if (current != null && WalkthroughSettings.Shared.AutoCollapseTopics)
            {
                TopicNode[] kept = next.ParentHierarchy.Concat(new[] { next }).ToArray();
                foreach (TopicNode left in current.ParentHierarchy.Concat(new[] { current }).Except(kept).Where(node => node.HasSubTopics))
                    left.IsExpanded = false;
            }
            view.PreviewNavigateToNode(next, () => _documentView.PresentationNavigator.CurrentPresentationNode = next);
        }

        private bool CanStep(int direction)
        {
            MapView view = CurrentMapView;
            if (!IsPresentationMode || view == null)
                return false;
            if (view.PresentationMode == PresentationMode.Slides)
                return NextSlide(direction) != null;
            return NextTopic(view.Map, direction) != null;
        }

        /// <summary>
        /// The slide next to the current one in the given direction, passing over hidden slides;
        /// null past either end.
        /// </summary>
        private PresentationSlide NextSlide(int direction)
        {
            int index = Slides.IndexOf(CurrentSlide) + direction;
            while (index >= 0 && index < Slides.Count && Slides[index].IsHidden)
                index += direction;
            return index >= 0 && index < Slides.Count ? Slides[index] : null;
        }

        /// <summary>
        /// The topic a walkthrough steps to in reading order: any topic when it visits all topics,
        /// else those down to the levels it expands. From a topic it does not visit, it goes on
        /// from that topic's nearest visited parent; null past either end.
        /// </summary>
        private TopicNode NextTopic(Map map, int direction)
        {
            WalkthroughSettings settings = WalkthroughSettings.Shared;
            TopicNode[] topics = map.RootTopic.AllTopicNodesIncludingSelf
                .Where(node => settings.VisitAllTopics || node.Level <= settings.ExpandTopicLevels).ToArray();
            TopicNode current = _documentView.PresentationNavigator.CurrentPresentationNode;
            while (current != null && !topics.Contains(current))
                current = current.ParentTopicNode;
            int position = Array.IndexOf(topics, current) + direction;
            return position >= 0 && position < topics.Length ? topics[position] : null;
        }

        private void GoToNextSlide(object sender, ExecutedRoutedEventArgs e)
        {
            Step(1);
        }

        private void CanGoToNextSlide(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanStep(1);
        }

        private void GoToPreviousSlide(object sender, ExecutedRoutedEventArgs e)
        {
            Step(-1);
        }

        private void CanGoToPreviousSlide(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanStep(-1);
        }

        /// <summary>
        /// Edits the given slide, or ends editing when it is the one being edited.
        /// </summary>
        private void ToggleSlideEditing(object sender, ExecutedRoutedEventArgs e)
        {
            var slide = CommandTool.GetParameter(e) as PresentationSlide;
            if (slide == null || ShownDocument.View.CurrentEditingSlide == slide)
            {
                _documentView.PresentationNavigator.EndEditSlide();
                return;
            }
            ShownDocument.View.CurrentEditingSlide = slide;
            _documentView.PresentationNavigator.ShowSlide(slide);
        }

        private void CanExecuteSlideEditing(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsPresentationMode && ShownDocument != null
                && (CommandTool.GetParameter(e) is PresentationSlide || ShownDocument.View.CurrentEditingSlide != null);
        }

        private void MoveSlide(ExecutedRoutedEventArgs e, bool toTop)
        {
            var slide = CommandTool.GetParameter(e) as PresentationSlide ?? CurrentSlide;
            using (UndoManager.BeginGroup(ShownDocument))
            {
                ShownDocument.PresentationSlides.Remove(slide);
                if (toTop)
                    ShownDocument.PresentationSlides.Insert(0, slide);
                else
                    ShownDocument.PresentationSlides.Add(slide);
            }
        }

        private bool CanMoveSlide(CanExecuteRoutedEventArgs e)
        {
            var slide = CommandTool.GetParameter(e) as PresentationSlide ?? CurrentSlide;
            return !IsPresentationMode && slide != null && Slides.Contains(slide);
        }

        /// <summary>
        /// Bound to the move-to-top command: the slide goes to the start of the list.
        /// </summary>
        private void MoveSlideToTop(object sender, ExecutedRoutedEventArgs e)
        {
            MoveSlide(e, true);
        }

        private void CanMoveSlideToTop(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanMoveSlide(e);
        }

        private void MoveSlideToEnd(object sender, ExecutedRoutedEventArgs e)
        {
            MoveSlide(e, false);
        }

        private void CanMoveSlideToEnd(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanMoveSlide(e);
        }

        private void OnPresentationSettingsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            new PresentationSettingsWindow { Settings = ShownDocument.PresentationSettings, Owner = this }.ShowDialog();
        }

        private void CanExecuteAlways(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Sets how close the presented slide is shown, for the slide given or the current one.
        /// </summary>
        private void OnSlideZoomExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var zoom = (SlideZoomMode)CommandTool.GetParameter(e);
            PresentationSlide slide = ShownDocument.View.CurrentEditingSlide ?? CurrentSlide;
            slide.ZoomSetting = zoom;
            _documentView.PresentationNavigator.ShowSlide(slide);
        }

        private void CanExecuteSlideZoom(object sender, CanExecuteRoutedEventArgs e)
        {
            PresentationSlide slide = ShownDocument == null ? null : ShownDocument.View.CurrentEditingSlide ?? CurrentSlide;
            e.CanExecute = slide != null && CommandTool.GetParameter(e) is SlideZoomMode;
            if (e.CanExecute)
                CommandTool.SetIsChecked(e, slide.ZoomSetting == (SlideZoomMode)CommandTool.GetParameter(e));
        }

        private void ToggleSlideMatrix(object sender, ExecutedRoutedEventArgs e)
        {
            if (_documentView.IsSlideMatrixVisible())
                _documentView.CloseSlideMatrix();
            else
                _documentView.ShowSlideMatrix();
        }

        private void CanToggleSlideMatrix(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _documentView.Document != null;
        }

        /// <summary>
        /// The walkthrough options are kept in the walkthrough settings; each command toggles its
        /// option and shows it checked.
        /// </summary>
        private void executeSetWalkthroughVisitAllTopics(object sender, ExecutedRoutedEventArgs e)
        {
            WalkthroughSettings.Shared.VisitAllTopics = !WalkthroughSettings.Shared.VisitAllTopics;
        }

        private void canExecuteSetWalkthroughVisitAllTopics(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            CommandTool.SetIsChecked(e, WalkthroughSettings.Shared.VisitAllTopics);
        }

        private void executeSetWalkthroughAutoCollapseTopics(object sender, ExecutedRoutedEventArgs e)
        {
            WalkthroughSettings.Shared.AutoCollapseTopics = !WalkthroughSettings.Shared.AutoCollapseTopics;
        }

        private void canExecuteSetWalkthroughAutoCollapseTopics(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            CommandTool.SetIsChecked(e, WalkthroughSettings.Shared.AutoCollapseTopics);
        }

        /// <summary>
        /// The command's parameter is the number of topic levels a walkthrough opens.
        /// </summary>
        private void executeSetWalkthroughExpandTopicLevels(object sender, ExecutedRoutedEventArgs e)
        {
            WalkthroughSettings.Shared.ExpandTopicLevels = Convert.ToInt32(CommandTool.GetParameter(e));
        }

        private void canExecuteSetWalkthroughExpandTopicLevels(object sender, CanExecuteRoutedEventArgs e)
        {
            object levels = CommandTool.GetParameter(e);
            e.CanExecute = levels != null;
            if (e.CanExecute)
                CommandTool.SetIsChecked(e, WalkthroughSettings.Shared.ExpandTopicLevels == Convert.ToInt32(levels));
        }

        /// <summary>
        /// The slides are written as images into a folder named after the document, at a place the
        /// export window asks for.
        /// </summary>
        private void executeExportSlides(object sender, ExecutedRoutedEventArgs e)
        {
            PresentationExportingWindow.DoExport(ShownDocument, GetDefaultFileName(ShownDocument) ?? "Presentation");
        }

        private void canExecuteExportSlides(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsPresentationMode && Slides.Count > 0;
        }

        /// <summary>
        /// The slide list stands below the map while the setting says so.
        /// </summary>
        private void ShowPresentationPanel()
        {
            Settings.Shared.ShowPresentationPanel = true;
            if (slideList == null)
            {
                // Each slide of the list is shown by a PresentationSlide view of this window's document view.
                var slide = new FrameworkElementFactory(typeof(MineTro.Gui.Presentation.PresentationSlide));
                slide.SetValue(MineTro.Gui.Presentation.PresentationSlide.DocumentViewProperty, _documentView);
                slideList = new SlideList { DataContext = _documentView, VerticalAlignment = VerticalAlignment.Bottom, Height = 120,
                                            ItemTemplate = new DataTemplate { VisualTree = slide } };
                Grid.SetRow(slideList, 2);
                windowGrid.Children.Add(slideList);
            }
            slideList.Visibility = Visibility.Visible;
        }

        private void HidePresentationPanel()
        {
            Settings.Shared.ShowPresentationPanel = false;
            if (slideList != null)
                slideList.Visibility = Visibility.Collapsed;
        }

        private void TogglePresentationPanel()
        {
            if (Settings.Shared.ShowPresentationPanel)
                HidePresentationPanel();
            else
                ShowPresentationPanel();
        }

        #endregion

        #region Updates

        private void OnUpdateDownloadFailed(object sender, GenericEventArgs<Exception> e)
        {
            ExtensionMethods.Send(this, new ErrorMessageHandler { Error = e }.ShowError);
        }

        /// <summary>
        /// An exit asked for while the update downloads waits for it: the installer runs once the
        /// download has ended and the documents have closed.
        /// </summary>
        private void OnExitDuringUpdateDownload()
        {
            isCheckingForUpdates = true;
        }

        #endregion

        #region Autosave

        /// <summary>
        /// The file the shown document was autosaved to, or the autosave it was restored from (whose
        /// name the start keeps as the document's custom name); null while it has none.
        /// </summary>
        private string AutoSaveFilePath
        {
            get
            {
                if (autoSaveFilePath == null && DocumentManager.CustomName != null)
                    return Path.Combine(DocumentManager.AutoSaveDirectory, DocumentManager.CustomName);
                return autoSaveFilePath;
            }
        }

        /// <summary>
        /// Writes a changed document to its autosave file, named after the document under the
        /// autosave prefix, and leaves it changed; the plug-ins hear of the save as an autosave.
        /// </summary>
        private void OnAutoSaveTimerTick(object sender, EventArgs e)
        {
            Document document = DocumentManager.Document;
            if (document == null || !document.HasChanges)
                return;

            autoSaveFilePath = AutoSaveFilePath;
            if (autoSaveFilePath == null)
            {
                string name = DocumentManager.AutoSavePrefix + (Path.GetFileNameWithoutExtension(CurrentFilePath) ?? GetDefaultFileName(document));
                autoSaveFilePath = Path.Combine(DocumentManager.AutoSaveDirectory, name + StringTable.LookupString(36864));
                // The autosave of another window's document keeps its file.
                for (int i = 2; File.Exists(autoSaveFilePath); i++)
                    autoSaveFilePath = Path.Combine(DocumentManager.AutoSaveDirectory, name + " " + i + StringTable.LookupString(36864));
            }

            var saving = new DocumentSavingEventArgs(document, true);
            RaiseDocumentSaving(saving);
            if (saving.Cancel)
                return;
            try
            {
                DocumentManager.SaveDocument(autoSaveFilePath, true);
            }
            catch (IOException ex)
            {
                Logger.Shared.Log(LogSeverity.Warning, "Autosave failed", autoSaveFilePath, ex);
                return;
            }
            OnDocumentSaved(new DocumentSavedEventArgs(document, true));
        }

        /// <summary>
        /// Deletes the autosave of a document that has been saved or closed.
        /// </summary>
        private void DeleteAutoSave(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
            autoSaveFilePath = null;
        }

        #endregion

        public partial class RibbonButtonWrapper
        {
            public MineTro.Wpf.Controls.NMButtonDropDown DropDownButton { get; private set; }
        }

        private partial class MapSelectionService
        {
            public void Select(IEnumerable<ITopicNode> nodes)
            {
                MapView.SelectExclusively(nodes.OfType<TopicNode>().Where(node => node.Map == MapView.Map).ToArray());
            }

            /// <summary>
            /// The service holds one map; selecting it again keeps it.
            /// </summary>
            public void Select(IMap map)
            {
            }
        }
    }
}
