using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Xml.Serialization;
using Microsoft.Win32;
using MineTro.Utils;
using MineTro.Utils.Logging;
using System.Threading;
using MineTro.Wpf.ProgressBar;

namespace MineTro.Subscription
{
    public static class SubscriptionMgr
    {
        private const string REGISTRY_RELATIVE_PATH = @"Subscription";
        private const string REGISTRY_KEY_NAME = @"Subscription";

        private const int DEFAULT_SALT_LENGTH = 256;
        private const string DEFAULT_STORE_KEY = @"STORE_KEY_PLACEHOLDER";

        public const int MAX_TOPIC_NUMBER_FOR_LITE_USER = 25;

        public static event EventHandler SubscriptionStatusChanged;

        public static readonly TimeSpan EXPIRE_DATE_TOLERANCE = TimeSpan.FromDays(21);

        static readonly byte[] _iv = System.Text.Encoding.ASCII.GetBytes("MYsaltisLongString");

        private static ThreadStart logoutMethod;

        public static SubscriptionStatus LatestSubscriptionStatus { get; private set; }

        static SubscriptionMgr()
        {
            var statusString = ReadFromRegistry(REGISTRY_KEY_NAME);
            if (statusString != "")
            {
                try
                {
                    statusString = Decrypt(statusString, DEFAULT_STORE_KEY);
                    using (var o = new MemoryStream())
                    {
                        using (var w = new StreamWriter(o))
                        {
                            w.Write(statusString);
                            w.Flush();
                            o.Seek(0, SeekOrigin.Begin);
                            var sr = new XmlSerializer(typeof(SubscriptionStatus));
                            LatestSubscriptionStatus = (SubscriptionStatus)sr.Deserialize(o);
                        }
                    }
                }
                catch(Exception e) 
                {
                    Logger.Shared.Log(LogSeverity.Error, "Failed to read saved subscription status from registry. Do nothing and continue. ", e);
                }

            }
        }

        private static string ReadFromRegistry(string key)
        {
            string path = string.Format("Software\\{0}\\{1}\\{2}", System.Windows.Forms.Application.CompanyName, System.Windows.Forms.Application.ProductName, REGISTRY_RELATIVE_PATH);
            using (var regKey = Registry.CurrentUser.OpenSubKey(path, false))
            {
                if (regKey == null)
                    return "";
                try
                {
                    return regKey.GetValue(key, "").ToString();
                }
                catch
                {
                    return "";
                }
            }
        }

        private static void WriteToRegistry(string key, string value)
        {
            string path = string.Format("Software\\{0}\\{1}\\{2}", System.Windows.Forms.Application.CompanyName, System.Windows.Forms.Application.ProductName, REGISTRY_RELATIVE_PATH);
            using (var regKey = Registry.CurrentUser.OpenSubKey(path, true))
            {
                if (regKey == null)
                {
                    using (var subKey = Registry.CurrentUser.CreateSubKey(path))
                    {
                        subKey.SetValue(key, value);
                    }
                }
                else
                {
                    regKey.SetValue(key, value);
                }
            }
        }


        public static bool Login(bool calledForInitial)
        {
            if (LatestSubscriptionStatus == null)
            {
                var loginForm = new SignInForm();
                loginForm.ShowInTaskbar = calledForInitial;
                loginForm.ShowActivated = true;
                if (!calledForInitial)
                {
                    loginForm.Owner = Application.Current.MainWindow;
                }
                return loginForm.ShowDialog() == true;
            }
            else
            {
                if (Login(LatestSubscriptionStatus.UserName, LatestSubscriptionStatus.HashedPassword, LatestSubscriptionStatus.Token))
                    return true;

                var retryForm = new SignInForm();
                retryForm.ShowInTaskbar = calledForInitial;
                retryForm.ShowActivated = true;
                return retryForm.ShowDialog() == true;
            }
        }

        public static bool Login(string userName, string password, string token = null)
        {
            var pw = new ProgressWindow();
            SubscriptionStatus p_status = null;
            var retrieved = pw.ShowProgress(
                "Loading.....".Localize(),
                () =>
                {
                    p_status = APIs.login(userName, password, token);
                }
            );

            if (retrieved)
            {
                if (pw.ExceptionHappend == null)
                {
                    SaveStatus(p_status);
                    return true;
                }
                else
                {
                    MessageBox.Show(pw.ExceptionHappend.Message, "Sign in");
                    SaveStatus(null);
                    return false;
                }
            }
            else
            {
                if (pw.ExceptionHappend is System.Net.WebException)
                {
                    if (LatestSubscriptionStatus != null)
                        return true;
                    MessageBox.Show(pw.ExceptionHappend.Message, "Sign in");
                    SaveStatus(null);
                    return false;
                }
                else if (pw.ExceptionHappend != null)
                {
                    MessageBox.Show(pw.ExceptionHappend.Message, "Sign in");
                    SaveStatus(null);
                }
            }

            return false;
        }

        private static void SaveStatus(SubscriptionStatus status)
        {
            LatestSubscriptionStatus = status;

            using (var o = new MemoryStream())
            {
                var sr = new XmlSerializer(typeof(SubscriptionStatus));
                sr.Serialize(o, status);
                o.Seek(0, SeekOrigin.Begin);
                using (var r = new StreamReader(o))
                {
                    var content = r.ReadToEnd();
                    WriteToRegistry(REGISTRY_KEY_NAME, Encrypt(content, DEFAULT_STORE_KEY));
                }
            }

            if (SubscriptionStatusChanged != null)
                SubscriptionStatusChanged(null, EventArgs.Empty);
        }

        #region Encrypt and Decrypt

        /// <summary>
        /// Encrypt given plain text using a key derived from the given key string.
        /// </summary>
        private static string Encrypt(string text, string key)
        {
            byte[] toEncrypt = System.Text.Encoding.UTF8.GetBytes(text);
            byte[] keyBytes;

            using (var db = new PasswordDeriveBytes(key, null))
            {
                keyBytes = db.GetBytes(DEFAULT_SALT_LENGTH / 8);
            }

            using (var aes = new RijndaelManaged())
            {
                aes.Mode = CipherMode.CBC;
                using (var encryptor = aes.CreateEncryptor(keyBytes, _iv))
                {
                    using (var stream = new MemoryStream())
                    {
                        using (var cs = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
                        {
                            cs.Write(toEncrypt, 0, toEncrypt.Length);
                            cs.FlushFinalBlock();

                            byte[] encrypted = stream.ToArray();
                            return Convert.ToBase64String(encrypted);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decrypt given encrypted text using a key derived from the given key string.
        /// </summary>
        private static string Decrypt(string encryptedBase64, string key)
        {
            byte[] encrypted = Convert.FromBase64String(encryptedBase64);
            byte[] keyBytes;
            using (var db = new PasswordDeriveBytes(key, null))
            {
                keyBytes = db.GetBytes(DEFAULT_SALT_LENGTH / 8);
            }

            using (var aes = new RijndaelManaged())
            {
                aes.Mode = CipherMode.CBC;
                using (var decryptor = aes.CreateDecryptor(keyBytes, _iv))
                {
                    using (var stream = new MemoryStream(encrypted))
                    {
                        using (var cs = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
                        {
                            byte[] resultBytes = new byte[encrypted.Length];
                            int length = cs.Read(resultBytes, 0, resultBytes.Length);

                            return System.Text.Encoding.UTF8.GetString(resultBytes, 0, length);
                        }
                    }
                }
            }
        }
        #endregion

        public static void Logout()
        {
            if (logoutMethod == null)
            {
                logoutMethod = new ThreadStart(backgroupLogout);
            }
            new Thread(logoutMethod).Start();
        }

        public static bool IsLiteUser()
        {
            if (LatestSubscriptionStatus != null)
            {
                switch (LatestSubscriptionStatus.SubscriptionType)
                {
                    case SubscriptionType.free:
                        return true;
                    default:
                        var now = DateTime.Now;
                        if (now - LatestSubscriptionStatus.CurrentSubscriptionExpireDate >= EXPIRE_DATE_TOLERANCE)
                            return true;
                        if (LatestSubscriptionStatus.ServerTime - LatestSubscriptionStatus.CurrentSubscriptionExpireDate >= EXPIRE_DATE_TOLERANCE)
                            return true;
                        return LatestSubscriptionStatus.ActiveStatus != SubscriptionActiveStatus.active;
                }
            }
            return true;
        }

        public static bool IsExpired()
        {
            if (LatestSubscriptionStatus != null)
            {
                if (LatestSubscriptionStatus.SubscriptionType == SubscriptionType.free)
                    return false;
                else
                {
                    if (DateTime.Now > LatestSubscriptionStatus.CurrentSubscriptionExpireDate)
                        return true;
                }
            }
            return false;
        }

        public static void ShowTopicLimitMessage()
        {
            if (MessageBox.Show(
                "The maximum number of topics allowed to open concurrently is " + MAX_TOPIC_NUMBER_FOR_LITE_USER + ", which is the limitation for lite user. Would you like to learn more about the service level minetro can provide and upgrade your user account ?",
                "Subscription", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                OpenUserSettingPage();
            }
        }

        public static void OpenUserSettingPage()
        {
            MineTro.Utils.Shell.OpenWebBrowser("https://www.minetro.com/pricing/");
        }

        public static void OpenSignupPage()
        {
            MineTro.Utils.Shell.OpenWebBrowser("https://www.minetro.com/nm-signup/");
        }

        public static void OpenResetPasswordPage()
        {
            MineTro.Utils.Shell.OpenWebBrowser("https://www.minetro.com/nm-login/?page=request-password-reset");
        }

        public static void OpenMineTroStorePage()
        {
            MineTro.Utils.Shell.OpenWebBrowser("https://www.minetro.com/order/index.asp");
        }

        private static void backgroupLogout()
        {
            try
            {
                APIs.NotifyLogout(LatestSubscriptionStatus.Token);
            }
            catch (Exception e)
            {
                Logger.Shared.Log(LogSeverity.Error, e);
            }
            SaveStatus(null);
        }
    }
}
