/*
 * The program's entry point: one process per user, the splash screen while the first window
 * loads, and the taskbar's jump list of recent files.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Shell;
using MineTro.Gui;

namespace MineTro.MainApplication
{
    public static class AppMain
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // A later start hands its files to the running program and ends here.
            if (!SingleInstanceApplicationHelper.IsFirstInstance(args))
                return;
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }

        /// <summary>
        /// Shows the splash screen; it fades out once the first window has loaded.
        /// </summary>
        public static void OpenSplashScreen()
        {
            new SplashScreen("Resources/Splash.png").Show(true);
        }

        /// <summary>
        /// Deletes the quick launch shortcut that earlier installations put on the taskbar.
        /// </summary>
        public static void RemoveOldQuickLaunchIcons()
        {
            string shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                           @"Microsoft\Internet Explorer\Quick Launch\MineTro.lnk");
            if (File.Exists(shortcut))
                File.Delete(shortcut);
        }

        /// <summary>
        /// Lists the recent files in the taskbar button's jump list.
        /// </summary>
        public static void RefreshTaskbarJumpList()
        {
            JumpList jumpList = new JumpList();
            foreach (string path in Settings.RecentFiles)
                jumpList.JumpItems.Add(new JumpPath { Path = path, CustomCategory = "Recent" });
            JumpList.SetJumpList(Application.Current, jumpList);
            jumpList.Apply();
        }
    }
}
