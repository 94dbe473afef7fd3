/*
 * Code-behind for a licence information dialog that holds the user name, company, licence type and
 * an optional expiry as dependency properties. The window is its own data context, so its markup
 * can bind to these properties. OK closes the dialog with a true result. Purchase only opens the
 * purchase page and leaves the window open. Entering a key closes the dialog with true only when
 * the key prompt reports success.
 */
using System;
using System.Windows;

namespace MineTro.Licensing
{
    public partial class LicenseInformationWindow
    {
        /// <summary>
        /// Property names come from string table lookups. Each wrapper property below reads and
        /// writes through its field, and every field defaults to null.
        /// </summary>
        public static readonly DependencyProperty UserNameProperty = DependencyProperty.Register(StringTable.LookupString(48721), typeof(string), typeof(LicenseInformationWindow), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CompanyProperty = DependencyProperty.Register(StringTable.LookupString(47619), typeof(string), typeof(LicenseInformationWindow), new UIPropertyMetadata(null));
        public static readonly DependencyProperty LicenseTypeProperty = DependencyProperty.Register(StringTable.LookupString(48742), typeof(string), typeof(LicenseInformationWindow), new UIPropertyMetadata(null));
        /// <summary>
        /// Nullable, so a licence with no expiry can hold null.
        /// </summary>
        public static readonly DependencyProperty LicenseExpiryProperty = DependencyProperty.Register(StringTable.LookupString(48746), typeof(DateTime?), typeof(LicenseInformationWindow), new UIPropertyMetadata(null));

        public LicenseInformationWindow()
        {
            InitializeComponent();
            DataContext = this;
        }

        public string UserName
        {
            get { return (string) GetValue(UserNameProperty); }
            set { SetValue(UserNameProperty, value); }
        }

        public string Company
        {
            get { return (string) GetValue(CompanyProperty); }
            set { SetValue(CompanyProperty, value); }
        }

        public string LicenseType
        {
            get { return (string) GetValue(LicenseTypeProperty); }
            set { SetValue(LicenseTypeProperty, value); }
        }

        public DateTime? LicenseExpiry
        {
            get { return (DateTime?) GetValue(LicenseExpiryProperty); }
            set { SetValue(LicenseExpiryProperty, value); }
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnPurchaseClick(object sender, RoutedEventArgs e)
        {
            LicenseManager.OpenPurchasePage();
        }

        private void OnEnterLicenseKeyClick(object sender, RoutedEventArgs e)
        {
            if (LicenseManager.PromptForLicenseKey(this))
                DialogResult = true;
        }
    }
}
