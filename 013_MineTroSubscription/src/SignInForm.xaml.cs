using System.Windows;
using System.Windows.Navigation;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;
using MineTro.Utils;

namespace MineTro.Subscription
{
    /// <summary>
    /// Interaction logic for SignInForm.xaml
    /// </summary>
    public partial class SignInForm : Window
    {
        public string UserName
        {
            get { return userNameTextBox.Text; }
        }

        public string HashedPassword
        {
            get
            {
                string salt = "auth_salt";
                var pwd = passwordTextBox.Password + salt;

                byte[] pwdData = Encoding.UTF8.GetBytes(pwd);

                SHA256Managed sha256 = new SHA256Managed();
                byte[] result = sha256.ComputeHash(pwdData);
                string s = "";
                foreach (var b in result)
                {
                    s += string.Format("{0:x2}", b);
                }
                return s;
            }
        }

        public SignInForm()
        {
            InitializeComponent();
            userNameTextBox.Focus();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(UserName.Trim()))
            {
                var result = MessageBox.Show("Username not supplied".Localize());
                this.userNameTextBox.Focus();
                return;
            }

            if (passwordTextBox.Password.Length < 8)
            {
                MessageBox.Show("Password must have at least 8 characters".Localize());
                this.passwordTextBox.Focus();
                return;
            }

            if (SubscriptionMgr.Login(UserName, HashedPassword))
            {
                DialogResult = true;
                return;
            }

            userNameTextBox.Focus();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void SignupButton_Click(object sender, RoutedEventArgs e)
        {
            SubscriptionMgr.OpenSignupPage();
        }

        private void ResetPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            SubscriptionMgr.OpenResetPasswordPage();
        }

        private void BuyNowButton_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
