using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Artefact.Animation;
using MineTro.Data;
using MineTro.Gui.Presentation;
using MineTro.Presenter;
using MineTro.Wpf.DragAndDrop;

namespace MineTro.Gui.View
{
    /// <summary>
    /// Shows the maps of a document as tabs, each map in its own map view, made when its tab is first shown.
    /// </summary>
    public class DocumentView : UserControl
    {
        private readonly Grid _root = new Grid();
        private readonly TabControl _tabs = new TabControl();
        private readonly Dictionary<Map, MapView> _views = new Dictionary<Map, MapView>();
        private Document _document;
        private bool _areTabsVisible = true;
        private PresentationSlideMatrix _slideMatrix;
        private PresentationSlideImagesManager _slideImages;
        private PresentationPanel _presentationPanel;
        private AnimationCombo _outro;
        private ILayerAnimation _outroBubbles;
        private AnimationControlWindow _outroControls;

        public DocumentView()
        {
            _root.Children.Add(_tabs);
            Content = _root;
            PresentationNavigator = new PresentationNavigator(this);
            _tabs.SelectionChanged += OnSelectionChanged;
            DragDropManager.SetDragSourceAdvisor(_tabs, new MapTabDragAdvisor { TabControl = _tabs, DocViewer = this });
            new MapTabDropAdvisor { TabControl = _tabs, DocViewer = this };
        }

        public event RoutedPropertyChangedEventHandler<Document> DocumentChanged;

        /// <summary>
        /// Raised with each map view, as its sender, when the view is made, so that the window can bind its commands to it.
        /// </summary>
        public event System.EventHandler MapViewCreated;

        public PresentationNavigator PresentationNavigator { get; private set; }

        /// <summary>
        /// Draws the images of the document's slides, for the slide list and the slide matrix; one for each document shown.
        /// </summary>
        public PresentationSlideImagesManager PresentationSlideImagesManager
        {
            get
            {
                if (_slideImages != null && _slideImages.Document != _document) {
                    _slideImages.Dispose();
                    _slideImages = null;
                }

                if (_slideImages == null && _document != null)
                    _slideImages = new PresentationSlideImagesManager(_document);
                return _slideImages;
            }
        }

        public Document Document
        {
            get { return _document; }
            set
            {
                if (_document == value)
                    return;

                Document old = _document;
                CloseSlideMatrix();
                if (old != null)
                    old.Maps.CollectionChanged -= OnMapsChanged;
                _document = value;
                _views.Clear();
                RefreshTabs();
                if (_document != null) {
                    _document.Maps.CollectionChanged += OnMapsChanged;
                    SelectedMap = _document.SelectedMap;
                }

                if (DocumentChanged != null)
                    DocumentChanged(this, new RoutedPropertyChangedEventArgs<Document>(old, value));
            }
        }

        public Map SelectedMap
        {
            get
            {
                var tab = _tabs.SelectedItem as TabItem;
                return tab == null ? null : tab.Tag as Map;
            }
            set { _tabs.SelectedItem = _tabs.Items.OfType<TabItem>().FirstOrDefault(tab => tab.Tag == value); }
        }

        public MapView SelectedView
        {
            get { return SelectedMap == null ? null : GetOrCreateView(SelectedMap); }
        }

        public bool AreTabsVisible
        {
            get { return _areTabsVisible; }
            set
            {
                _areTabsVisible = value;
                foreach (TabItem tab in _tabs.Items)
                    tab.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool IsMouseOverMapArea
        {
            get { return SelectedView != null && SelectedView.IsMouseOver; }
        }

        /// <summary>
        /// The panel over the map that shows how the map is presented, made when it is first shown.
        /// </summary>
        public bool IsPresentationPanelVisible
        {
            get { return _presentationPanel != null && _presentationPanel.Visibility == Visibility.Visible; }
            set
            {
                if (_presentationPanel == null) {
                    if (!value)
                        return;
                    _presentationPanel = new PresentationPanel { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom };
                    _root.Children.Add(_presentationPanel);
                }

                _presentationPanel.PresentationMode = SelectedView == null ? PresentationMode.Edit : SelectedView.PresentationMode;
                _presentationPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool HasView(Map map)
        {
            return _views.ContainsKey(map);
        }

        public MapView GetOrCreateView(Map map)
        {
            MapView view;
            if (!_views.TryGetValue(map, out view)) {
                view = new MapView { Document = this, Map = map };
                _views.Add(map, view);
                if (MapViewCreated != null)
                    MapViewCreated(view, System.EventArgs.Empty);
            }

            return view;
        }

        /// <summary>
        /// The tabs show when the document has more than one map.
        /// </summary>
        public void RefreshAreTabsVisible()
        {
            AreTabsVisible = _document != null && _document.Maps.Count > 1;
        }

        /// <summary>
        /// The name of the map that a presentation without a title of its own is named after.
        /// </summary>
        public static string GetMapNameForPresentation(Document doc)
        {
            Map first = doc.Maps.FirstOrDefault();
            return first != null ? first.Name : string.Empty;
        }

        public bool IsSlideMatrixVisible()
        {
            return _slideMatrix != null;
        }

        /// <summary>
        /// Shows the document's slides in a grid over the maps; the arrow keys move through them.
        /// </summary>
        public void ShowSlideMatrix()
        {
            if (_slideMatrix != null || _document == null)
                return;

            _slideMatrix = new PresentationSlideMatrix(this);
            _slideMatrix.KeyDown += (sender, e) => ((PresentationSlideMatrix)sender).NotifyKeyPressed(e.Key);
            _root.Children.Add(_slideMatrix);
        }

        public void CloseSlideMatrix()
        {
            if (_slideMatrix == null)
                return;

            _root.Children.Remove(_slideMatrix);
            _slideMatrix = null;
        }

        /// <summary>
        /// Shows the welcome screen over the map: the presentation's title and subtitle (the map's
        /// name when it has no title) on the animated background, with its scrolling text and the time,
        /// and the animations' control window beside it. Clicks go through to the map, which steps on.
        /// </summary>
        public void ShowOutro()
        {
            PresentationSettings settings = _document.PresentationSettings;
            if (_outro == null)
                _outro = new AnimationCombo { IsHitTestVisible = false };

            string[] scrollingText = settings.ScrollingText ?? new string[0];
            _outro.ShowTitle(string.IsNullOrEmpty(settings.Title) ? GetMapNameForPresentation(_document) : settings.Title, settings.SubTitle,
                settings.DisplayTime ? scrollingText.Concat(new[] { "%TIME%" }).ToArray() : scrollingText);
            if (!_root.Children.Contains(_outro))
                _root.Children.Insert(1, _outro);
            if (_outroBubbles == null) {
                _outroBubbles = _outro.StartAnimation(new AnimationItem(typeof(BackgroundBubbles)));
                _outroControls = new AnimationControlWindow();
                _outroControls.SetAnimationCombo(_outro);
                _outroControls.Show();
            }
            _outro.AlphaTo(1, 1);
        }

        /// <summary>
        /// Ends the welcome screen and closes its control window: at once, or letting it fade out.
        /// </summary>
        public void StopOutro(bool immediately)
        {
            if (_outroBubbles == null)
                return;

            _outro.StopAnimation(_outroBubbles, immediately);
            _outroBubbles = null;
            _outroControls.Close();
            if (immediately)
                _root.Children.Remove(_outro);
            else
                _outro.AlphaTo(0, 1).OnComplete((ease, percent) => _root.Children.Remove(_outro));
        }

        /// <summary>
        /// One tab a map, in the document's order; a tab's header carries its map as its data, which a drag of the header carries.
        /// </summary>
        private void RefreshTabs()
        {
            Map selected = SelectedMap;
            foreach (TabItem tab in _tabs.Items)
                tab.Content = null;
            _tabs.Items.Clear();
            if (_document != null) {
                foreach (Map map in _document.Maps)
                    _tabs.Items.Add(new TabItem { Header = new TextBlock { Text = map.Name, DataContext = map }, Tag = map });
                SelectedMap = selected;
            }

            RefreshAreTabsVisible();
        }

        private void OnMapsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RefreshTabs();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != _tabs)
                return;

            var tab = _tabs.SelectedItem as TabItem;
            if (tab == null)
                return;

            var map = (Map)tab.Tag;
            tab.Content = GetOrCreateView(map);
            _document.View.SelectedMapId = map.Id;
        }
    }
}
