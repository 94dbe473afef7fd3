/*
 * Shows a modal notice that a feature is not available in the running edition. The window binds to
 * itself, so its title text comes from EditionText. That text is rebuilt from ProgramInformation
 * whenever the shared Context raises a change.
 */
using System.Windows;
using System.ComponentModel;
using MineTro.Utils;

namespace MineTro.Common
{
	/// <summary>
	/// Interaction logic for NotSupportedDialog.xaml
	/// </summary>
	public partial class NotSupportedDialog : Window
	{
		public static readonly DependencyProperty EditionTextProperty =
			DependencyProperty.Register("EditionText", typeof (string), typeof (NotSupportedDialog),
			                            new UIPropertyMetadata(null));

		public NotSupportedDialog()
		{
			InitializeComponent();
			// Self as DataContext lets the XAML bind straight to EditionText.
			DataContext = this;

			Context.Instance.PropertyChanged += Context_PropertyChanged;
			// Unsubscribing on close stops the long-lived Context from holding this window and
			// updating it after it is gone.
			Closed += (s, args) => Context.Instance.PropertyChanged -= Context_PropertyChanged;

			UpdateWindowTitle();
		}

		public static void ShowWarningMessage()
		{
            var window = new NotSupportedDialog {Owner = Application.Current.MainWindow};
            // Reuses the main window's icon, or none when there is no owner.
            window.Icon = window.Owner != null ? window.Owner.Icon : null;
            window.ShowDialog();
		}

		private void UpdateWindowTitle()
		{
		    // A fresh snapshot is taken each time so the text reflects the current Context flags,
		    // e.g. "<title> Pro Edition (Not Activated)".
		    ProgramInformation programInformation = ProgramInformation.CreateInstance();
			EditionText = programInformation.ApplicationInformation.Name + " " +
				programInformation.ApplicationInformation.Edition;
		}

		public string EditionText
		{
			get { return (string)GetValue(EditionTextProperty); }
			set { SetValue(EditionTextProperty, value); }
		}

		private void _OK_Click(object sender, RoutedEventArgs e)
		{
            DialogResult = true;
			Close();
		}

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Shell.OpenWebBrowser("http://www.vendor.example/");
        }

		/// <summary>
		/// Handles the ContextPropertyChanged event of the Context control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		void Context_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateWindowTitle();
		}
	}
}
