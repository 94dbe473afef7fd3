/*
 * Collects a document's title, description and tags through three dependency properties that the
 * markup binds to text boxes, with the control itself as data context. A change to any of the
 * three re-checks whether the upload button is enabled, which needs all three to be non-empty. On
 * load, keyboard focus goes to the first blank field.
 */
using System.Windows;
using System.Windows.Controls;
namespace MineTro.Connect
{
    public partial class DocumentDetails : UserControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(StringTable.LookupString(14975), typeof(string), typeof(DocumentDetails), new UIPropertyMetadata(null));
        public string Title
        {
            get
            {
                return (string) GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(StringTable.LookupString(14913), typeof(string), typeof(DocumentDetails), new UIPropertyMetadata(null));
        public string Description
        {
            get
            {
                return (string) GetValue(DescriptionProperty);
            }
            set
            {
                SetValue(DescriptionProperty, value);
            }
        }
        public static readonly DependencyProperty TagsProperty = DependencyProperty.Register(StringTable.LookupString(14925), typeof(string), typeof(DocumentDetails), new UIPropertyMetadata(null));
        public string Tags
        {
            get
            {
                return (string) GetValue(TagsProperty);
            }
            set
            {
                SetValue(TagsProperty, value);
            }
        }
        public DocumentDetails()
        {
            InitializeComponent();
            // Markup bindings such as {Binding Title} resolve against this control's own
            // properties. The text boxes push their edits back when they lose focus, which is the
            // default for TextBox.Text.
            DataContext = this;
            // All three properties start as null, so the button stays disabled until each one has
            // been filled.
            buttonUpload.IsEnabled = false;
            Loaded += OnDocumentDetailsLoaded;
        }
        void OnDocumentDetailsLoaded(object sender, RoutedEventArgs e)
        {
            // The order of these checks sets the priority. For example, with a title but no
            // description, focus lands on the description box. Whitespace-only text counts as
            // blank here.
            if (string.IsNullOrWhiteSpace(Title))
            {
                textBoxTitle.Focus();
            }
            else if (string.IsNullOrWhiteSpace(Description))
            {
                textBoxDescription.Focus();
            }
            else if (string.IsNullOrWhiteSpace(Tags))
            {
                textBoxTags.Focus();
            }
            else
            {
                buttonUpload.Focus();
            }
        }
        void OnTagsHelpButtonClicked(object sender, RoutedEventArgs e)
        {
            tagsHelp.Visibility = (tagsHelp.Visibility == Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if ((e.Property == TitleProperty) || (e.Property == DescriptionProperty) || (e.Property == TagsProperty))
            {
                RefreshUploadButtonEnabled();
            }
        }
        void RefreshUploadButtonEnabled()
        {
            // InitializeComponent assigns buttonUpload, so a property change that arrives before
            // then finds it null and is ignored.
            if (buttonUpload != null)
            {
                buttonUpload.IsEnabled = !(((string.IsNullOrEmpty(Title) || string.IsNullOrEmpty(Description)) || string.IsNullOrEmpty(Tags)));
            }
        }
    }
}
