/*
 * Obtains proxy credentials and runs network work that retries when the proxy demands
 * authentication. Credentials first come from the current user's registry key, where the password
 * is DPAPI-protected and Base64-encoded. When a request fails with 407, the user is asked through
 * a modal dialog on the UI thread, and the call is repeated with the new credentials. Writing
 * credentials back is a separate call that the caller must make.
 */
using System;
using System.Net;
using System.Windows;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace MineTro.Common
{
    public class NetworkHelper
    {
        /// <summary>
        /// Returns null when no proxy applies to dest or the user cancels the dialog. Otherwise it
        /// returns the name and password that were entered.
        /// </summary>
        public static NetworkCredential GetCredentials(Uri dest)
        {
            NetworkCredential credential = null;
            Uri currentProxyUri = null;

            // Declared as a closure so that the same code can run directly or through the
            // dispatcher, and so that it can fill credential for the outer method to return.
            Action proxyTask = () =>
            {
                var userCredentialDialog = new UserCredentialDialog();
                // If setting the owner throws a SystemException, the dialog is centred on the
                // screen instead.
                try
                {
                    userCredentialDialog.Owner = Application.Current.MainWindow;
                }
                catch (SystemException ex)
                {
                    userCredentialDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                userCredentialDialog.Title = userCredentialDialog.Title +
                    string.Format(" ({0})", currentProxyUri.Host);

                if (userCredentialDialog.ShowDialog() == true)
                {
                    credential = new NetworkCredential
                    {
                        UserName = userCredentialDialog.userNameTextBox.Text,
                        Password = userCredentialDialog.passwordBox.Password
                    };
                }
            };

            // determine proxy
            currentProxyUri = WebRequest.GetSystemWebProxy().GetProxy(dest);
            // A proxy URI equal to dest means the system goes direct, so no dialog is shown. Off
            // the UI thread, the dialog is posted to the dispatcher and Wait blocks the caller
            // until it closes.
            if (currentProxyUri != null && currentProxyUri != dest)
            {
                // perform UI task (modal dialog)
                if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
                    Application.Current.Dispatcher.BeginInvoke(proxyTask).Wait();
                else
                    proxyTask();
            }
            return credential;
        }

        /// <summary>
        /// The worker receives the stored registry credentials first, possibly with null name and
        /// password. Any WebException other than 407 Proxy Authentication Required is rethrown, as
        /// is a 407 that the user cancels.
        /// </summary>
        public static object PerformNetworkAccessWithProxyAuthentication(Func<NetworkCredential, object> worker, Uri uri)
        {
            NetworkCredential credential = ReadNetworkCredentialFromRegistry();
            bool retry = false;
            int retryCounter = 3;
            while (true)
            {
                try
                {
                    retry = false;
                    return worker(credential);
                }
                catch (WebException ex)
                {
                    // The counter is post-decremented, so failures three, two and one still allow
                    // a retry and the fourth failure rethrows: the worker runs at most four times.
                    if (retryCounter-- == 0)
                        throw;
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                        {
                            if ((credential = GetCredentials(uri)) != null)
                                retry = true;
                            else
                                throw;
                        }
                        else
                            throw;
                    }
                    else
                        throw;
                }
                if (!retry)
                    break;
            }
            return null;
        }

        /// <summary>
        /// Builds Software\&lt;company&gt;\&lt;subkey&gt;. For reading, a missing key yields null.
        /// For writing, a missing key is created.
        /// </summary>
        static RegistryKey OpenProductSubKey(RegistryKey rk, string subkey, bool writable)
        {
            string str = string.Format(@"Software\{0}\{1}", System.Windows.Forms.Application.CompanyName, subkey);
            RegistryKey registryKey = rk.OpenSubKey(str, writable);
            if (registryKey == null && writable)
                registryKey = rk.CreateSubKey(str);
            return registryKey;
        }

        /// <summary>
        /// The stored password is Base64 text of DPAPI-protected bytes, with the UTF-8 user name as
        /// extra entropy. If decryption fails, Password ends up null while UserName is kept.
        /// </summary>
        public static NetworkCredential ReadNetworkCredentialFromRegistry()
        {
            var credential = new NetworkCredential();
            using (RegistryKey registryKey = OpenProductSubKey(Registry.CurrentUser, @"Diagrammer\ProxyCredential", writable: false))
            {
                if (registryKey != null)
                {
                    credential.UserName = registryKey.GetValue("UserName") as string;
                    credential.Password = registryKey.GetValue("Password") as string;
                }
            }
            if (!string.IsNullOrEmpty(credential.Password))
            {
                var buffer = UnprotectMemory(Convert.FromBase64String(credential.Password), Encoding.UTF8.GetBytes(credential.UserName));
                credential.Password = buffer != null ? Encoding.UTF8.GetString(buffer) : null;
            }
            return credential;
        }

        /// <summary>
        /// Nothing is written unless both fields are non-null and protection succeeds. The user
        /// name doubles as the entropy that reading needs to decrypt.
        /// </summary>
        public static void WriteNetworkCredentialToRegistry(NetworkCredential credential)
        {
            if (credential.UserName != null && credential.Password != null)
            {
                var data = ProtectMemory(Encoding.UTF8.GetBytes(credential.Password), Encoding.UTF8.GetBytes(credential.UserName));
                if (data != null)
                {
                    using (RegistryKey registryKey = OpenProductSubKey(Registry.CurrentUser, @"Diagrammer\ProxyCredential", writable: true))
                    {
                        registryKey.SetValue("UserName", credential.UserName);
                        registryKey.SetValue("Password", Convert.ToBase64String(data));
                    }
                }
            }
        }

        /// <summary>
        /// Returns null both for input that IsEmpty reports as empty and when DPAPI rejects the
        /// data. For example, data protected by another Windows user or with a different user name
        /// as entropy fails in CurrentUser scope.
        /// </summary>
        private static byte[] UnprotectMemory([MarshalAs(UnmanagedType.LPArray)] byte[] data, byte[] optionalEntropy)
        {
            if (data.IsEmpty()) return null;
            byte[] decryptedData = null;
            try
            {
                decryptedData = ProtectedData.Unprotect(data, optionalEntropy, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException)
            {
            }
            return decryptedData;
        }

        /// <summary>
        /// A CryptographicException is swallowed, so the caller receives null and skips the write.
        /// </summary>
        private static byte[] ProtectMemory([MarshalAs(UnmanagedType.LPArray)] byte[] data, byte[] optionalEntropy)
        {
            byte[] encryptedData = null;
            try
            {
                encryptedData = ProtectedData.Protect(data, optionalEntropy, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException)
            {
            }
            return encryptedData;
        }
    }
}
