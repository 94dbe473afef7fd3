using System;
using System.Windows;
using System.Windows.Controls;
using MineTro.Data;

namespace MineTro.Gui
{
    /// <summary>
    /// Interaction logic for SaveThemeWindow.xaml
    /// </summary>
    public partial class SaveThemeWindow : Window
    {
        /// <summary>
        /// Theme Dependency Property
        /// </summary>
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme",
                typeof(Theme),
                typeof(SaveThemeWindow),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets Theme.
        /// </summary>
        public Theme Theme
        {
            get { return (Theme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        /// <summary>
        /// Is Save Enabled Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsSaveEnabledProperty =
            DependencyProperty.Register("IsSaveEnabled",
                typeof(bool),
                typeof(SaveThemeWindow),
                new UIPropertyMetadata(true));

        /// <summary>
        /// Gets or sets a value indicating whether this instance is save enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is save enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsSaveEnabled
        {
            get
            {
                return (bool)GetValue(IsSaveEnabledProperty);
            }
            set
            {
                SetValue(IsSaveEnabledProperty, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SaveThemeWindow"/> class.
        /// </summary>
        public SaveThemeWindow()
        {
            InitializeComponent();

            this.DataContext = this;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if ((e.Property == ThemeProperty) &&
                Theme != null)
            {
                themeName.Text = this.Theme.Name;
            }
        }

        /// <summary>
        /// Verify whether the themename is valid
        /// </summary>
        /// <returns>true if the themename is valid</returns>
        private bool DoVerification()
        {
            if (string.IsNullOrWhiteSpace(themeName.Text)
                )
            {
                MessageBox.Show(this, Localization.U8SaveThemeMustNonEmptyName.Localize());
                return false;
            }
            else
            {
                this.Theme.Name = themeName.Text;
            }

            return true;
        }

        /// <summary>
        /// Save as new theme
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void saveNewBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!DoVerification())
            {
                return;
            }

            this.DialogResult = true;
            SaveAsNew.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Save current theme
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!DoVerification())
            {
                return;
            }

            this.DialogResult = true;
            Save.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when user click 'save' button
        /// </summary>
        public event EventHandler Save;

        /// <summary>
        /// Occurs when user click 'create new theme' button
        /// </summary>
        public event EventHandler SaveAsNew;
    }
}
