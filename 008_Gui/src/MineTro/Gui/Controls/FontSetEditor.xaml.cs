/*
 * Dialog for building a font set from five font pickers and a name. On first load, the pickers and
 * the name box are filled from the current FontSet's first five theme fonts, in the order title,
 * first level, second level, callout, notes. Save as new reads the pickers back in that same order
 * and rejects an unresolved font or a blank name with a localized message. Otherwise it stores a
 * new FontSet in the FontSet property and closes with a true dialog result, so callers read
 * FontSet after ShowDialog returns.
 */
namespace MineTro.Gui.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using MineTro.Data;
    using System.Linq;
    using MineTro.Wpf;
    using MineTro.Utils;

    /// <summary>
    /// Interaction logic for FontSetEditor.xaml
    /// </summary>
    public partial class FontSetEditor : Window, IFontSetProvider
    {
        public static readonly DependencyProperty SaveButtonTextProperty = DependencyProperty.Register(ResourceStrings.GetDecodedString(32433), typeof(String), typeof(FontSetEditor), new UIPropertyMetadata(null));
        /// <summary>
        /// The default is cloned once at registration, so every editor whose FontSet is never set
        /// shares that single copy rather than the built-in default itself.
        /// </summary>
        public static readonly DependencyProperty FontSetProperty = DependencyProperty.Register(ResourceStrings.GetDecodedString(27086), typeof(FontSet), typeof(FontSetEditor), new UIPropertyMetadata(FontSet.DefaultFontSet.Clone()));

        /// <summary>
        /// Event to notify when a new font is selected.
        /// </summary>
        public event EventHandler FontSetChanged;

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="FontSetEditor"/> class.
        /// </summary>
        public FontSetEditor()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing keeps the controls from being refilled, and the user's choices
            // overwritten, if Loaded fires again.
            Loaded -= OnLoaded;

            SetEditorControls();
        }

        #endregion // Construction

        #region Properties

        /// <summary>
        /// Gets or sets the string that is displayed in the Save FontSet button on the dialog.
        /// </summary>
        /// <value>A string, the text to be displayed in the Save FontSet button.</value>
        public string SaveButtonText
        {
            get { return (string)GetValue(SaveButtonTextProperty); }
            set { SetValue(SaveButtonTextProperty, value); }
        }

        public FontSet FontSet
        {
            get { return (FontSet)GetValue(FontSetProperty); }
            set { SetValue(FontSetProperty, value); }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sets the editor controls.
        /// </summary>
        private void SetEditorControls()
        {
            // ThemeFonts must hold at least five entries, and indexes 0 to 4 map to the same slots
            // that SaveAsNew_Click builds.
            titleFont.SelectedFontName = FontSet.ThemeFonts[0].GetFontFamily(this).Source;
            firstLevelFont.SelectedFontName = FontSet.ThemeFonts[1].GetFontFamily(this).Source;
            secondLevelFont.SelectedFontName = FontSet.ThemeFonts[2].GetFontFamily(this).Source;
            calloutFont.SelectedFontName = FontSet.ThemeFonts[3].GetFontFamily(this).Source;
            notesFont.SelectedFontName = FontSet.ThemeFonts[4].GetFontFamily(this).Source;
            fontSetName.Text = FontSet.DisplayName;
        }

        #endregion // Private methods

        [DoNotObfuscate]
        private void SaveAsNew_Click(object sender, RoutedEventArgs e)
        {
            FontFamily[] ff = new FontFamily[5]
            {
                titleFont.SelectedFont.GetFontFamily(this),
                firstLevelFont.SelectedFont.GetFontFamily(this),
                secondLevelFont.SelectedFont.GetFontFamily(this),
                calloutFont.SelectedFont.GetFontFamily(this),
                notesFont.SelectedFont.GetFontFamily(this)
            };

            // If any picker's selection yields no font family, saving is blocked and the dialog
            // stays open so the user can correct it.
            if (ff.Any(item => item == null))
            {
                MessageBox.Show(this, LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(26946)));
                return;
            }

            if (string.IsNullOrWhiteSpace(fontSetName.Text))
            {
                MessageBox.Show(this, LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(27027)));
                return;
            }

            // The typed name is passed exactly as entered, without trimming.
            FontSet fontSet = new FontSet(fontSetName.Text, ff);

            FontSet = fontSet;

            // Setting DialogResult is only allowed when the window was opened with ShowDialog, and
            // a true value is what the caller sees as success.
            DialogResult = true;
            Close();
        }
    }
}
