/*
 * WPF dialog whose OK handler sets a true dialog result and saves a network credential through
 * NetworkHelper, holding the typed name and password only when remember is checked.
 */
using System.Net;
using System.Windows;
using MineTro.Utils;

namespace MineTro.Common
{
    public partial class UserCredentialDialog : Window
    {
        public UserCredentialDialog()
        {
            InitializeComponent();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // Blank name and password by default, so an unchecked remember box still writes a
            // credential, only with empty fields.
            var credentials = new NetworkCredential("", "");
            if (rememberCheckbox.IsChecked == true)
            {
                credentials.UserName = userNameTextBox.Text;
                credentials.Password = passwordBox.Password;
            }

            NetworkHelper.WriteNetworkCredentialToRegistry(credentials);
        }
    }
}
