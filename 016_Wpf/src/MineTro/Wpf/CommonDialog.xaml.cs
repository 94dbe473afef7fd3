/*
 * Wraps the given element in a dialog window, inserted first in contentHolder ahead of its XAML
 * children; OK sets DialogResult true and Cancel sets it false, and when Cancel is hidden the OK
 * button also answers Escape through IsCancel.
 */
using System.Windows;
using System.Windows.Controls;

namespace MineTro.Wpf {
    /// <summary>
    /// Interaction logic for CommonDialog.xaml
    /// </summary>
    public partial class CommonDialog : Window {
        public CommonDialog(FrameworkElement content, bool showCancel) {
            InitializeComponent();

            contentHolder.Children.Insert(0, content);

            cancelButton.Visibility = showCancel ? Visibility.Visible : Visibility.Collapsed;

            if(!showCancel)
                okButton.IsCancel = true;
        }

        private void okButton_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
        }
    }
}
