/*
 * Holds the licence of this installation. The key entered by the user is kept in the shared
 * configuration and counts only while it passes LicenseManager.IsLicenseValid: a well-formed key
 * whose decrypted bytes carry their own checksum, that has not expired and is not on the revocation
 * list. The context's edition comes from that licence; without one the program runs as a trial, with
 * no pro or platinum features.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MineTro.Common;
using MineTro;
using MineTro.Licensing;
using MineTro.MainApplication.Resources;
using MineTro.Utils;
using MineTro.Utils.Configuration;

internal static class LicenseManager
{
    private const string LicenseKeySetting = "LicenseKey";
    private const string TrialEditionName = "Trial";

    /// <summary>
    /// The stored licence, or null when none is stored or it no longer passes the checks.
    /// </summary>
    internal static LicenseInfo License
    {
        get
        {
            string key = ConfigurationProvider.Shared.GetValue<string>(LicenseKeySetting, null);
            if (string.IsNullOrEmpty(key) || !LicenseInfo.IsValidKey(key))
                return null;
            LicenseInfo info = new LicenseInfo(key);
            return IsLicenseValid(info) ? info : null;
        }
    }

    internal static bool IsLicensed
    {
        get { return License != null; }
    }

    internal static bool IsTrial
    {
        get { return !IsLicensed; }
    }

    internal static bool IsLicenseValid(LicenseInfo info)
    {
        if (!info.HasValidChecksum)
            return false;
        if (info.Expiry.HasValue && info.Expiry.Value < DateTime.Today)
            return false;
        return !LicenseBlacklist.Instance.IsBlacklisted(info);
    }

    /// <summary>
    /// Hands the context the edition of the current licence, so it can work out which features
    /// are enabled.
    /// </summary>
    internal static void RegisterStatusProvider()
    {
        Context.Initialize(() =>
        {
            LicenseInfo license = License;
            return license == null ? TrialEditionName : license.Edition;
        });
    }

    internal static void RefreshState()
    {
        Context.Instance.Refresh();
    }

    internal static void OpenPurchasePage()
    {
        Shell.OpenWebBrowser(Distributor.Instance.PurchaseUrl);
    }

    internal static void ShowLicenseInformation(Window owner)
    {
        LicenseInfo license = License;
        LicenseInformationWindow window = new LicenseInformationWindow { Owner = owner };
        if (license != null)
        {
            window.LicenseType = license.Edition;
            window.LicenseExpiry = license.Expiry;
        }
        window.ShowDialog();
    }

    /// <summary>
    /// Asks for a key and stores it when it passes the checks; returns whether it was stored.
    /// </summary>
    internal static bool PromptForLicenseKey(Window owner)
    {
        TextBox keyBox = new TextBox { MinWidth = 300, Margin = new Thickness(8) };
        Button okButton = new Button { Content = "OK", IsDefault = true, Margin = new Thickness(8) };
        StackPanel panel = new StackPanel();
        panel.Children.Add(keyBox);
        panel.Children.Add(okButton);
        Window prompt = new Window { Owner = owner, Content = panel, SizeToContent = SizeToContent.WidthAndHeight, Title = "License key".Localize() };
        okButton.Click += (s, e) => prompt.DialogResult = true;
        if (prompt.ShowDialog() != true)
            return false;

        string key = keyBox.Text.Trim();
        if (!LicenseInfo.IsValidKey(key) || !IsLicenseValid(new LicenseInfo(key)))
        {
            MessageBox.Show(owner, Strings.LicenseKey_InvalidLisenceKey.Localize());
            return false;
        }
        ConfigurationProvider.Shared.SetValue(LicenseKeySetting, key);
        ConfigurationProvider.Shared.Save();
        RefreshState();
        return true;
    }
}
