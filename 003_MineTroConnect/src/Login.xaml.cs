/*
 * Asks for the service's user name and password. The button issues DialogCommands.OK, which the
 * caller binds. With "remember me" set, the name and the password (kept encrypted for the current
 * Windows user by AppSettings) fill the boxes the next time.
 */
using System.Windows;
using System.Windows.Controls;

namespace MineTro.Connect
{
    public partial class Login : UserControl
    {
        public Login()
        {
            InitializeComponent();
            checkBoxRememberMe.IsChecked = AppSettings.Default.RememberMe;
            textBoxUsername.Text = AppSettings.Default.PlainSetting;
            passwordBox.Password = AppSettings.Default.ProtectedSetting;
        }

        public string Username
        {
            get { return textBoxUsername.Text; }
        }

        public string Password
        {
            get { return passwordBox.Password; }
        }

        void OnLoginButtonClicked(object sender, RoutedEventArgs e)
        {
            AppSettings.Default.RememberMe = checkBoxRememberMe.IsChecked == true;
            AppSettings.Default.PlainSetting = Username;
            if (AppSettings.Default.RememberMe)
                AppSettings.Default.ProtectedSetting = Password;
            AppSettings.Default.Save();
        }
    }
}
