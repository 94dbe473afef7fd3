/*
 * A dialog that collects a document title, a description and tags through three dependency
 * properties, with the window as its own DataContext. Any change to one of them rechecks whether
 * OK is enabled. On load, the first empty field gets focus. OK sets DialogResult to true, so the
 * caller of ShowDialog can read the entered values.
 */
using System.Windows;
using System.Windows.Controls;

namespace MineTro.MainApplication
{
    /// <summary>
    /// Interaction logic for DocumentPropertiesWindow.xaml
    /// </summary>
    public partial class DocumentPropertiesWindow : Window
    {
        #region DependencyProperty registration

        public static readonly DependencyProperty DocumentTitleProperty = DependencyProperty.Register( "DocumentTitle", typeof( string ), typeof( DocumentPropertiesWindow ), new UIPropertyMetadata(null) );
        public string DocumentTitle
        {
            get { return (string)GetValue(DocumentTitleProperty); }
            set { SetValue(DocumentTitleProperty, value); }
        }

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register( "Description", typeof( string ), typeof( DocumentPropertiesWindow ), new UIPropertyMetadata( null ) );
        public string Description
        {
            get { return (string)GetValue( DescriptionProperty ); }
            set { SetValue( DescriptionProperty, value ); }
        }

        public static readonly DependencyProperty TagsProperty = DependencyProperty.Register( "Tags", typeof( string ), typeof( DocumentPropertiesWindow ), new UIPropertyMetadata( null ) );
        public string Tags
        {
            get { return (string)GetValue( TagsProperty ); }
            set { SetValue( TagsProperty, value ); }
        }

        protected override void OnPropertyChanged( DependencyPropertyChangedEventArgs e )
        {
            base.OnPropertyChanged( e );
            // Only these three properties affect the OK button, and other property changes on the
            // window are ignored here.
            if( e.Property == DocumentTitleProperty || e.Property == TagsProperty || e.Property == DescriptionProperty )
            {
                UpdateButtonState();
            }
        }

        #endregion // DependencyProperty registration

        #region Init

        public DocumentPropertiesWindow()
        {
            InitializeComponent();
            
            // Set the context of this window to itself
            this.DataContext = this;
            // OK starts disabled because the properties default to null and OnPropertyChanged runs
            // only on later changes; setting all three after construction enables it.
            buttonOK.IsEnabled = false;
            this.Loaded += new RoutedEventHandler( DocumentPropertiesWindow_Loaded );
            // Spell checking for all three boxes follows the shared setting as it is when the
            // window is built, and later changes to the setting do not reach an open window.
            textBoxDescription.SpellCheck.IsEnabled = textBoxTags.SpellCheck.IsEnabled = textBoxTitle.SpellCheck.IsEnabled = MineTro.Gui.Settings.Shared.EnableSpellCheck;
        }

        void DocumentPropertiesWindow_Loaded( object sender, RoutedEventArgs e )
        {
            // Focus goes to the first of title, description and tags that is null, empty or
            // whitespace; if all are filled, OK gets focus.
            if( string.IsNullOrWhiteSpace( DocumentTitle ) )
            {
                textBoxTitle.Focus();
            }
            else if( string.IsNullOrWhiteSpace( Description ) )
            {
                textBoxDescription.Focus();
            }
            else if( string.IsNullOrWhiteSpace( Tags ) )
            {
                textBoxTags.Focus();
            }
            else
            {
                buttonOK.Focus();
            }
        }

        #endregion // init
        
        private void buttonTagsHelp_Click( object sender, RoutedEventArgs e )
        {
            // Any state other than Collapsed, including Hidden, becomes Collapsed.
            tagsHelp.Visibility = tagsHelp.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UpdateButtonState()
        {
            // buttonOK can still be null if a property changes before InitializeComponent has
            // assigned it.
            if (buttonOK != null)
            {
                // All three must be non-empty, and whitespace-only text counts as filled here,
                // unlike in the Loaded handler.
                buttonOK.IsEnabled = !string.IsNullOrEmpty( DocumentTitle ) && !string.IsNullOrEmpty(Description) && !string.IsNullOrEmpty(Tags);
            }
        }

        private void buttonOK_Click( object sender, RoutedEventArgs e )
        {
            DialogResult = true;
            Close();
        }
    } // class DocumentPropertiesWindow
} // namespace MineTro.MainApplication
