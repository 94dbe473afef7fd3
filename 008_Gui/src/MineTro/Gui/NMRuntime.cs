/*
 * Holds application-wide static state (license flag, edition flags, quit action) and turns an
 * activated hyperlink into an action chosen by its link type. Files and plain URLs go to the
 * shell, MineTro document links are raised through the OpenMindMapHandler event (URL links after a
 * DownloadDialog download), and e-mail links open a new message. Relative file paths are resolved
 * against the directory of the document shown in the given view. Missing files and shell launch
 * failures are reported with a message box instead of being thrown.
 */
using System;
using System.ComponentModel;
using System.Windows;
using MineTro.GUI.Dialogs;
using MineTro.Utils;
using MineTro.Utils.Logging;

namespace MineTro.GUI
{
    using Data;
    using System.Drawing;
    using System.IO;
    using PowerGui.Utils;
    using System.Windows.Forms;
    using PowerGui;

    public class NMRuntime
    {
        public static GraphicsUnit PageUnit { get { return GraphicsUnit.Point; } }
        public static event EventHandler OnLicenseDataChanged;

        static bool appLicensed = false;
        public static bool AppLicensed {
            get { return appLicensed; }
            set {
                // Assigning the current value returns early, so OnLicenseDataChanged fires only on
                // a real change; it is raised with a null sender and null arguments.
                if (appLicensed == value) return;
                appLicensed = value;
                if (OnLicenseDataChanged != null) OnLicenseDataChanged(null, null);
            }
        }

        /// <summary>
        /// Mirrors AppLicensed, so it changes together with the license flag.
        /// </summary>
        public static bool ScreenwriterLicensed { get { return AppLicensed; } }
        public static void ShowDemoModeWarning()
        {
            System.Windows.MessageBox.Show(MsgStr.DemoModeWarning, MsgStr.DemoMode, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        public static void LogDemoModeWarningAsStatus()
        {
            Logger.Shared.Log(LogSeverity.Info, MsgStr.DemoModeWarning);
        }

        public static bool IsPlatinumVersion { get; set; }
        public static bool IsProVersion { get; set; }
        public static bool IsExpressVersion { get; set; }

        static PowerGui.Utils.UIMessage quitMessage;
        /// <summary>
        /// Until a message is assigned, each read builds a new UIMessage wrapping Application.Exit;
        /// the default is not stored in quitMessage.
        /// </summary>
        public static PowerGui.Utils.UIMessage QuitMessage { get { return quitMessage ?? new PowerGui.Utils.UIMessage(System.Windows.Forms.Application.Exit); }
            set { quitMessage = value; } }

        /// <summary>
        /// Link types not matched by any case fall through without any action or message.
        /// </summary>
        public static void OnFollowLinkURL(NovaView aView, NMHyperlink link)
        {
            switch (link.LinkType)
            {
                case NMHyperlinkLinkType.File:
                    {
                        string filename = link.LinkUrl ?? "";
                        filename = AbsoluteLinkPath(aView, filename);
                        if (!File.Exists(filename))
                        {
                            MessageBoxEx.Show(string.Format(MsgStr.CouldNotOpen_FILE_, filename), MsgStr.Problem);
                            return;
                        }
                        if (!ShellLaunch(filename))
                        {
                            MessageBoxEx.Show(string.Format(MsgStr.CouldNotOpen_FILE_, filename), MsgStr.Problem);
                            return;
                        }
                    }
                    break;

                case NMHyperlinkLinkType.Url:
                    {
                        // Any colon counts as a scheme, so an address with a port but no scheme,
                        // such as host:8080/page, is passed to the shell unchanged.
                        string url = link.LinkUrl ?? "";
                        // prepend a scheme if the URL has none (no : character inside)
                        if (url.IndexOf(":") < 0)
                            url = "http://" + url;

                        if (!ShellLaunch(url))
                        {
                            MessageBoxEx.Show(string.Format(MsgStr.CouldNotOpen_FILE_, url), MsgStr.Problem);
                            return;
                        }
                    }
                    break;

                case NMHyperlinkLinkType.MineTroDocumentUrl:
                    {
                        string filename = link.LinkUrl ?? "";
                        string select = link.LinkArg ?? "";

                        // An empty filename with a non-empty selection skips the download and goes
                        // straight to OpenMindMap with an empty filename; if both are empty, the
                        // empty filename still goes to DownloadDialog.
                        if (string.IsNullOrEmpty(filename) && !string.IsNullOrEmpty(select))
                        {
                            NMRuntime.OpenMindMap(filename, select);
                            return;
                        }

                        var d = new DownloadDialog();
                        // The callback passes the downloaded file together with the selection
                        // captured from LinkArg, so the selection survives the download.
                        d.Download(filename, (file) => { NMRuntime.OpenMindMap(file, select); });
                    }
                    break;

                case NMHyperlinkLinkType.MineTroDocumentFile:
                    {
                        string filename = link.LinkUrl ?? "";
                        string select = link.LinkArg ?? "";

                        // An empty filename skips path resolution and the existence check, so
                        // OpenMindMap receives an empty filename with the selection.
                        if (filename.Length > 0) filename = AbsoluteLinkPath(aView, filename);

                        if (filename.Length > 0 && !File.Exists(filename))
                        {
                            MessageBoxEx.Show((String.Format(MsgStr.CouldNotOpen_FILE_, filename)), MsgStr.Problem);
                            return;
                        }
                        NMRuntime.OpenMindMap(filename, select);
                    }
                    break;

                case NMHyperlinkLinkType.EMail:
                    {
                        string to = link.LinkUrl ?? "";
                        string subject = link.LinkArg ?? "";
                        string body = link.LinkArg2 ?? "";
                        // LinkUrl holds the recipient, LinkArg the subject and LinkArg2 the body;
                        // absent parts become empty strings.
                        Utils.Shell.CreateNewEMailMessage(to, subject, body);
                    }
                    break;
            }

        }

        /// <summary>
        /// Only Win32Exception is turned into false; any other exception from ExecuteShell reaches
        /// the caller.
        /// </summary>
        static bool ShellLaunch(string url)
        {
            try
            {
                Shell.ExecuteShell(url);
                return true;
            }
            catch (Win32Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A relative name such as notes\a.txt under an active document C:\maps\x.nmap becomes
        /// C:\maps\notes\a.txt; with no active filename, GetDirectoryName(null) returns null and
        /// the name is returned unchanged.
        /// </summary>
        static string AbsoluteLinkPath(NovaView aView, string filename)
        {
            if (!Path.IsPathRooted(filename))
            {
                string path = Path.GetDirectoryName(ActiveFilename(aView));
                if (path != null)
                    filename = Path.Combine(path, filename);
            }

            return filename;
        }

        /// <summary>
        /// Returns null as soon as the view, its map or the document filename is missing;
        /// GetFullPath resolves a relative document filename against the process working directory.
        /// </summary>
        static string ActiveFilename(NovaView aView)
        {
            if (aView == null) return null;
            NMMap map = aView.Map;
            if (map == null) return null;
            NMMapsDoc doc = map.Document;
            string filename = doc.Filename;
            if (filename == null) return null;
            return Path.GetFullPath(filename.ToString());            
        }

        /// <summary>
        /// With no subscribers to OpenMindMapHandler the call does nothing, so document links
        /// silently have no effect.
        /// </summary>
        public static void OpenMindMap(string filename, string select)
        {
            if (OpenMindMapHandler != null) OpenMindMapHandler(filename, select);
        }

        public static event OpenMindMap OpenMindMapHandler;

    }
}
