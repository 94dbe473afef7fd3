using System;
using System.Windows;
using System.Windows.Media;
using MineTro.Utils.Logging;

namespace MineTro.Utils
{
    using Collections.Generic;
    using System.Management;
    public static class SystemInfo
    {
        public static string GetProcessorName()
        {
            var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ResourceLoader.LookupString(21178));
            if (key == null)
                return null;
            object value = key.GetValue(ResourceLoader.LookupString(21865));
            return value != null ? value.ToString() : null;
        }

        public static int GetProcessorSpeed()
        {
            var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ResourceLoader.LookupString(21178));
            return (key != null) ? Converter.ToValue<int>(key.GetValue(ResourceLoader.LookupString(21877))) : 0;
        }

        public static Int64 GetTotalPhysicalMemory()
        {
            try
            {
                var searcher = new ManagementObjectSearcher(ResourceLoader.LookupString(21874));
                foreach (ManagementObject per_Pd_Space in searcher.Get())
                {
                    object m = per_Pd_Space[ResourceLoader.LookupString(21823)];
                    Int64 capacity = (Int64)(UInt64)m;
                    
                    return capacity;
                }
            }
            catch (Exception ex)
            {
                Logger.Shared.Log(LogSeverity.Warning, ResourceLoader.LookupString(21963), ex);
            }
            return 0;
        }
    }

    public class RenderingHelper : DependencyObject
    {
        public static readonly DependencyProperty ForceRerenderProperty =
            DependencyProperty.RegisterAttached(ResourceLoader.LookupString(21993),
                typeof(bool), typeof(RenderingHelper),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static void InvalidateRender(Visual target)
        {
            bool mInvalidated = (bool)target.GetValue(ForceRerenderProperty);
            target.SetValue(ForceRerenderProperty, !mInvalidated);
        }
    }
}
