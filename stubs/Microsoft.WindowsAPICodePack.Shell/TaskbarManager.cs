// Stand-in for the taskbar part of the Windows API Code Pack (Microsoft.WindowsAPICodePack.Shell),
// which no registry serves. The application ID is set for the whole process through the shell's
// SetCurrentProcessExplicitAppUserModelID, which Windows 7 and later offer.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public class TaskbarManager
    {
        private static readonly TaskbarManager instance = new TaskbarManager();
        private string applicationId;

        private TaskbarManager()
        {
        }

        public static TaskbarManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// True on Windows 7 (NT 6.1) and later, where the taskbar groups windows by application ID.
        /// </summary>
        public static bool IsPlatformSupported
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;
                return os.Platform == PlatformID.Win32NT && os.Version >= new Version(6, 1);
            }
        }

        public string ApplicationId
        {
            get { return applicationId; }
            set
            {
                if (!IsPlatformSupported)
                    throw new PlatformNotSupportedException("The taskbar application ID needs Windows 7 or later.");
                Marshal.ThrowExceptionForHR(SetCurrentProcessExplicitAppUserModelID(value));
                applicationId = value;
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SetCurrentProcessExplicitAppUserModelID(string appId);
    }
}
