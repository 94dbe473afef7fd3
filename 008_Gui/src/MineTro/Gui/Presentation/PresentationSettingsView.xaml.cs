/*
 * Edits a PresentationSettings object through a buffered copy. Assigning Settings copies the
 * object's six values into this view's own dependency properties, and the XAML binds to those
 * because the constructor makes the view its own DataContext. Edits stay in these properties until
 * the OK handler writes all six back to Settings and raises CloseClicked. The cancel handler
 * instead reloads the values from Settings, discarding the edits, before raising the same event.
 * When Settings is null the six properties are reset to their registered defaults.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MineTro.Data;
using MineTro.Utils;

namespace MineTro.Gui.Presentation
{
    /// <summary>
    /// Interaction logic for PresentationSettingsView.xaml
    /// </summary>
    public partial class PresentationSettingsView
    {
        #region Fields
        /// <summary>
        /// Settings holds the object being edited and the other six properties mirror its fields
        /// for binding. Their metadata defaults are null for the reference types and false for the
        /// two bools, and their registered names come from ResourceStrings.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register(
                ResourceStrings.GetDecodedString(24208),
                typeof(PresentationSettings),
                typeof(PresentationSettingsView),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(
                ResourceStrings.GetDecodedString(23579),
                typeof(string),
                typeof(PresentationSettingsView),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty SubtitleProperty =
            DependencyProperty.Register(
                ResourceStrings.GetDecodedString(16750),
                typeof(string),
                typeof(PresentationSettingsView),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty ScrollingTextProperty =
            DependencyProperty.Register(
                ResourceStrings.GetDecodedString(16791),
                typeof(string[]),
                typeof(PresentationSettingsView),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty DisplayTimeProperty =
            DependencyProperty.Register(
                ResourceStrings.GetDecodedString(16769),
                typeof(bool),
                typeof(PresentationSettingsView),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty TwitterSearchTermProperty =
            DependencyProperty.Register(
                ResourceStrings.GetDecodedString(16781),
                typeof(string),
                typeof(PresentationSettingsView),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty SpreadTheWordProperty =
            DependencyProperty.Register(
                ResourceStrings.GetDecodedString(16803),
                typeof(bool),
                typeof(PresentationSettingsView),
                new UIPropertyMetadata(false));

        #endregion

        public PresentationSettingsView()
        {
            InitializeComponent();
            // Makes the view its own binding source, so the XAML can bind directly to Title,
            // Subtitle and the other properties declared below.
            DataContext = this;
        }

        /// <summary>
        /// Gets or sets the presentation settings.
        /// </summary>
        /// <value>The presentation settings.</value>
        public PresentationSettings Settings
        {
            get { return (PresentationSettings)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Only a change of Settings reloads the buffer. The six mirror properties also pass
            // through here when HandleSettings assigns them, but they match no branch, so no loop
            // forms.
            if (e.Property == SettingsProperty)
                HandleSettings();
        }

        /// <summary>
        /// Copies Settings into the mirror properties, or clears them when Settings is null. It
        /// runs on every assignment of Settings and from Cancel to throw away unsaved edits.
        /// </summary>
        private void HandleSettings()
        {
            if (Settings != null)
            {
                Title = Settings.Title;
                Subtitle = Settings.SubTitle;
                ScrollingText = Settings.ScrollingText;
                TwitterSearchTerm = Settings.TwitterSearch;
                SpreadTheWord = Settings.SpreadTheWord;
                DisplayTime = Settings.DisplayTime;
                return;
            }

            // clear all values
            DependencyProperty[] properties = new[] { TitleProperty, SubtitleProperty, ScrollingTextProperty, DisplayTimeProperty, TwitterSearchTermProperty, SpreadTheWordProperty };
            // Setting UnsetValue drops the local value, so each property falls back to its
            // metadata default: null for Title, Subtitle, ScrollingText and TwitterSearchTerm, and
            // false for DisplayTime and SpreadTheWord.
            foreach (var property in properties)
                SetValue(property, DependencyProperty.UnsetValue);
        }

        /// <summary>
        /// Writes the buffered values back into Settings and does nothing when Settings is null.
        /// </summary>
        private void HandleActionResult()
        {
            if (Settings != null)
            {
                // All six assignments run inside one group opened by UndoManager.BeginGroup on
                // Settings. The using block disposes that group after the last assignment, or when
                // one of them throws.
                using (var trans = UndoManager.BeginGroup(Settings, ResourceStrings.GetDecodedString(16664)))
                {
                    Settings.Title = Title;
                    Settings.SubTitle = Subtitle;
                    Settings.ScrollingText = ScrollingText;
                    Settings.TwitterSearch = TwitterSearchTerm;
                    Settings.SpreadTheWord = SpreadTheWord;
                    Settings.DisplayTime = DisplayTime;
                }
            }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Subtitle
        {
            get { return (string)GetValue(SubtitleProperty); }
            set { SetValue(SubtitleProperty, value); }
        }

        public string[] ScrollingText
        {
            get { return (string[])GetValue(ScrollingTextProperty); }
            set { SetValue(ScrollingTextProperty, value); }
        }

        public bool DisplayTime
        {
            get { return (bool)GetValue(DisplayTimeProperty); }
            set { SetValue(DisplayTimeProperty, value); }
        }

        public string TwitterSearchTerm
        {
            get { return (string)GetValue(TwitterSearchTermProperty); }
            set { SetValue(TwitterSearchTermProperty, value); }
        }

        public bool SpreadTheWord
        {
            get { return (bool)GetValue(SpreadTheWordProperty); }
            set { SetValue(SpreadTheWordProperty, value); }
        }
        /// <summary>
        /// Will be called after close requested
        /// </summary>
        public event EventHandler CloseClicked;

        /// <summary>
        /// Reloading from Settings before raising CloseClicked makes the buffer match the saved
        /// values again by the time the close is signalled.
        /// </summary>
        private void Cancel()
        {
            HandleSettings();
            CloseClicked.RaiseEvent(this, EventArgs.Empty);
        }


        private void ok_Click(object sender, RoutedEventArgs e)
        {
            // The commit happens before the close event, so CloseClicked handlers already see the
            // updated Settings.
            HandleActionResult();
            CloseClicked.RaiseEvent(this, EventArgs.Empty);
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens a web browser through Shell, with a target string taken from ResourceStrings.
            Shell.OpenWebBrowser(ResourceStrings.GetDecodedString(16699));
        }
    }
}
