/*
 * The trial of an unlicensed installation: it starts on the first run, is stored in the shared
 * configuration, and lasts TrialDays. The trial unlocks nothing; it only drives the trial banner.
 */
using System;
using System.Windows;
using System.Windows.Media;
using MineTro.Utils.Configuration;

namespace MineTro.MainApplication
{
    internal static class TrialHelper
    {
        private const string TrialStartSetting = "TrialStart";
        private const int TrialDays = 30;

        public static bool IsTrialActivated
        {
            get { return global::LicenseManager.IsTrial; }
        }

        public static DateTime? TrialEnd
        {
            get
            {
                DateTime start = ConfigurationProvider.Shared.GetValue<DateTime>(TrialStartSetting, DateTime.MinValue);
                if (start == DateTime.MinValue)
                {
                    start = DateTime.Now;
                    ConfigurationProvider.Shared.SetValue(TrialStartSetting, start);
                }
                return start.AddDays(TrialDays);
            }
        }

        /// <summary>
        /// Collapses the trial banners shown in the window.
        /// </summary>
        public static void HideTrialRibbon(DependencyObject window)
        {
            if (window == null)
                return;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(window); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(window, i);
                if (child is TrialRibbon)
                    ((TrialRibbon)child).Visibility = Visibility.Collapsed;
                else
                    HideTrialRibbon(child);
            }
        }
    }
}
