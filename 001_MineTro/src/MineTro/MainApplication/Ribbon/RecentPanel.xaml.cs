/*
 * Lists the recent files from Settings and the distinct folders that hold them, exposed as
 * dependency properties that bind through the panel's own DataContext. The constructor subscribes
 * to changes in Settings.RecentFiles and fills both lists right away, and every later change
 * while the panel is loaded rebuilds them from scratch.
 */
using MineTro.Common;
using MineTro.Gui;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MineTro.Utils;

namespace MineTro.MainApplication.Ribbon
{
    /// <summary>
    /// Interaction logic for RecentPanel.xaml
    /// </summary>
    public partial class RecentPanel : UserControl
    {
        public RecentPanel()
        {
            InitializeComponent();
            Settings.RecentFiles.CollectionChanged += OnRecentFilesChanged;
            Loaded += (s, e) =>
            {
                Settings.RecentFiles.CollectionChanged -= OnRecentFilesChanged;
                Settings.RecentFiles.CollectionChanged += OnRecentFilesChanged;
                _Update();
            };
            Unloaded += (s, e) => Settings.RecentFiles.CollectionChanged -= OnRecentFilesChanged;
            _Update();
            // Set after the first _Update, so the bindings read values that are already filled.
            this.DataContext = this;
        }

        private void _Update()
        {
            // Duplicates are dropped before folders are derived, and each update assigns new
            // arrays, so bindings see a property change rather than an edit made in place.
            RecentFiles = Settings.RecentFiles.Distinct().ToArray();
            // For example, C:\a\x.map and C:\a\y.map yield the single place C:\a.
            RecentPlaces = RecentFiles.Select(x=>Path.GetDirectoryName(x)).Distinct().ToArray();
            // The label shows only when the list, after duplicates are removed, is empty.
            noRecentFilesLabel.Visibility = RecentFiles.IsEmpty() ? Visibility.Visible : Visibility.Collapsed;
        }

        public static readonly DependencyProperty RecentFilesProperty =
            DependencyProperty.Register("RecentFiles", typeof (IEnumerable<string>), typeof (RecentPanel),
                                        new UIPropertyMetadata(null));
        public IEnumerable<string> RecentFiles
        {
            get { return (IEnumerable<string>)GetValue(RecentFilesProperty);}
            set { SetValue(RecentFilesProperty, value); }
        }

        public static readonly DependencyProperty RecentPlacesProperty =
            DependencyProperty.Register("RecentPlaces", typeof (IEnumerable<string>), typeof (RecentPanel),
                                        new UIPropertyMetadata(null));
        public IEnumerable<string> RecentPlaces
        {
            get { return (IEnumerable<string>) GetValue(RecentPlacesProperty);}
            set { SetValue(RecentPlacesProperty, value); }
        }

        private void OnRecentFilesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _Update();
        }
    }
}
