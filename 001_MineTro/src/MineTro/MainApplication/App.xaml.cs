/*
 * Runs the editor's startup and shutdown. OnStartup calls InitializeMineTro first, so localization,
 * exception handling, licensing, the single-instance callback and keyboard shortcuts are ready
 * before any window opens. It then reads the autosave folder, opens the command-line files through
 * OpenWindowsFromArgs, and reopens each autosaved file through OpenDocument. Paths passed on by a
 * second instance go through the dispatcher into the same OpenWindowsFromArgs path. Exiting goes
 * through ExitMineTro, which closes every document window first. OnExit then saves the settings
 * and, if Restart was requested, starts a thread that relaunches the executable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using MineTro.Common;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Gui;
using MineTro.Subscription;
using MineTro.Utils;
using MineTro.Utils.Configuration;
using MineTro.ErrorReporting;
using Xceed.Wpf.DataGrid;

namespace MineTro.MainApplication
{
    /// <summary>
    /// Main MineTro app.
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Re-entrancy guard for ExitMineTro. It is set only while a close-all is running and is
        /// reset in its finally block.
        /// </summary>
        private bool _isExitCalled;
        /// <summary>
        /// Returns null only when the path does not exist. Otherwise it activates a window already
        /// showing that path, loads the file into a reusable window, or opens a new one. Paths are
        /// compared as exact strings, so "C:\a.x" and "c:\a.x" count as different files and the
        /// file opens twice.
        /// </summary>
        internal DocumentWindow OpenDocument(string path)
        {
            if (!File.Exists(path))
                return null;
            // With no windows open yet, the file always gets a fresh window. The window is shown
            // before the file is loaded.
            if (DocumentWindow.OpenWindows.IsEmpty())
            {
                DocumentWindow newWindow = new DocumentWindow();
                newWindow.Show();
                newWindow.OpenFile(path, false);
                return newWindow;
            }

            DocumentWindow window = DocumentWindow.OpenWindows.FirstOrDefault(w => w.CurrentFilePath == path);
            if (window != null)
            {
                window.Activate();
                return window;
            }

            // A window can be reused if it has no document manager, or if it holds an untouched
            // default document that was not filled from an autosave. Restored windows are skipped
            // so a recovered document is never overwritten.
            DocumentWindow firstDefWindow = DocumentWindow.OpenWindows.FirstOrDefault(w => w.DocumentManager == null || (w.DocumentManager.IsDefaultDocument && !w.HasBeenRestored));
            if (firstDefWindow != null)
            {
                firstDefWindow.OpenFile(path, false);
                firstDefWindow.Activate();
                return firstDefWindow;
            }

            firstDefWindow = new DocumentWindow();
            firstDefWindow.Show();
            firstDefWindow.OpenFile(path, false);
            return firstDefWindow;
        }

        private void MyProcessStartedOrArgsSend(string[] args)
        {
            // Invoke runs OpenWindowsFromArgs synchronously on the application's dispatcher
            // thread, so window creation happens there. The calling thread waits until it is done.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<String[]>(OpenWindowsFromArgs), args);
        }

        /// <summary>
        /// A non-empty args array opens only the arguments that are existing files. Null or empty
        /// args fall through to the fallback, which makes sure at least one window is shown and
        /// active.
        /// </summary>
        private void OpenWindowsFromArgs(string[] args)
        {
            if (args != null && args.Length >= 1)
            {
                string[] filesSpecifiedOnCommandLine = args.Where(File.Exists).ToArray();
                // Files whose extension equals the string from StringTable.LookupString(40815),
                // ignoring case, are opened together in the background. Every other existing file
                // is opened one at a time through OpenDocument.
                string[] filesToOpen = filesSpecifiedOnCommandLine.Where(f => string.Equals(Path.GetExtension(f), StringTable.LookupString(40815), StringComparison.InvariantCultureIgnoreCase)).ToArray();
                if (!filesToOpen.IsEmpty())
                    DocumentWindow.OpenDocumentsInBackground(filesToOpen);
                string[] filesNotFoundButWithPath = filesSpecifiedOnCommandLine.Except(filesToOpen).ToArray();
                // When no leftover files exist, the call with null falls through to the fallback,
                // so a window is still activated. For example, args {"x.txt"} where x.txt is
                // missing gives empty lists, so the fallback shows a window.
                if (filesNotFoundButWithPath.IsEmpty())
                {
                    OpenWindowsFromArgs(null);
                }
                foreach (string fileName in filesSpecifiedOnCommandLine.Except(filesToOpen))
                    OpenDocument(fileName);
                return;
            }

            //fallback if no document is open
            DocumentWindow docWindow = (from w in DocumentWindow.OpenWindows
                                        where w.DocumentManager == null || w.DocumentManager.IsDefaultDocument
                                        select w).FirstOrDefault();
            if (docWindow == null)
            {
                docWindow = new DocumentWindow();
                docWindow.Show();
            }
            docWindow.Activate();
        }

        private void OnStartup(object sender, StartupEventArgs e)
        {
            // Must run before anything else here, because it sets the explicit shutdown mode and
            // the global exception handler used by the rest of startup.
            InitializeMineTro();

            try
            {
                // Any exception is swallowed, so a failure to enable visual styles never stops
                // startup.
                System.Windows.Forms.Application.EnableVisualStyles();
            }
            catch
            {
            }
            AppMain.RemoveOldQuickLaunchIcons();
            SubscriptionMgr.Login(true);

            AppMain.OpenSplashScreen();
            LicenseManager.RefreshState();

            // The directory is created when missing, so GetFiles below always has a folder to
            // read.
            if (!Directory.Exists(DocumentManager.AutoSaveDirectory))
            {
                Directory.CreateDirectory(DocumentManager.AutoSaveDirectory);
            }

            // The autosave list is read before the command-line files are opened. Each entry is
            // then opened as its own document after those windows.
            string[] autoSaveFiles = Directory.GetFiles(DocumentManager.AutoSaveDirectory, DocumentManager.AutoSavePrefix + @"*").Where(f => !f.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase)).ToArray();

            OpenWindowsFromArgs(e.Args);

            if (!autoSaveFiles.IsEmpty())
            {
                foreach (string path in autoSaveFiles)
                {
                    try
                    {
                        // If OpenDocument returns null because the file vanished, the next line
                        // throws. That case lands in the catch, the same as a failed load.
                        DocumentWindow window = OpenDocument(path);
                        window.DocumentManager.DocumentFilePath = null; // don't save the path to the autosave to get Untitled
                        window.DocumentManager.CustomName =  Path.GetFileName(path); // however save the file name to suggest as it was for restoring...
                        window.HasBeenRestored = true;
                        MessageBox.Show(window,
                                        LocalizeStringExtension.Localize("RestoreDocMsg"),
                                        "MineTro",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information);
                    }
                    catch (Exception)
                    {
                        if (File.Exists(path + ".tmp"))
                            File.Delete(path + ".tmp");
                        File.Move(path, path + ".tmp");//don't try to restore this file
                    }
                }
            }
        }

        /// <summary>
        /// Check whether there is any internet connection available
        /// </summary>
        public static bool IsNetworkConnectionAvailable()
        {
            // Shows its own error box before returning false, so callers only need to check the
            // result.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                MessageBox.Show(LocalizeStringExtension.Localize("NetworkConnection"), LocalizeStringExtension.Localize("NetworkConnectionCaption"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return true;
        }

        public static bool IsLicensed()
        {
            // Like the network check, it warns the user with a message box before returning false.
            if (!(LicenseManager.IsLicensed))
            {
                MessageBox.Show(LocalizeStringExtension.Localize("AppInMaintainance"));
                return false;
            }
            return true;
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            // Settings are saved before any relaunch thread starts, so the new process reads the
            // saved values.
            ConfigurationProvider.Shared.Save();

            if (_isRestarting)
            {
                RestartLauncher restarter = new RestartLauncher { ExecutablePath = Assembly.GetEntryAssembly().Location };
                // A new Thread is a foreground thread by default, so the process stays alive until
                // the relaunch call has run.
                Thread t = new Thread(restarter.RelaunchAfterDelay);
                t.Start();
            }
        }

        /// <summary>
        /// Carries the executable path to the relaunch thread. The relaunch waits 500 ms before
        /// starting a new process from that path.
        /// </summary>
        private sealed class RestartLauncher
        {
            public string ExecutablePath;

            public void RelaunchAfterDelay()
            {
                Thread.Sleep(500);
                Process.Start(ExecutablePath);
            }
        }

        /// <summary>
        /// The action to execute, ins of exiting.
        /// if this is null, the application is shut down.
        /// </summary>
        public Action ExecuteInsteadOfExitingAction
        {
            get { return _executeInsteadOfExiting; }
            set { _executeInsteadOfExiting = value; }
        }

        /// <summary>
        /// Close all documents and exit this process.
        /// </summary>
        public void ExitMineTro(int exitCode)
        {
            // Repeated calls while a close-all is running return at once, so documents are not
            // asked to close twice.
            if (_isExitCalled)
            {
                return;
            }
            _isExitCalled = true;

            try
            {
                // If any document refuses to close, a pending restart is dropped and the application
                // keeps running.
                if (QueryCloseAllDocuments())
                {
                    if (_executeInsteadOfExiting != null)
                    {
                        _executeInsteadOfExiting();
                    }
                    else
                    {
                        GlobalExceptionHandler.ShutdownApplication(exitCode);
                    }
                }
                else
                {
                    _isRestarting = false;
                }
            }
            finally
            {
                // Reset even after a cancel or an exception, so the user can try to exit again
                // later.
                _isExitCalled = false;
            }
        }

        /// <summary>
        ///  Closes all <see cref="DocumentWindow"/> instances.
        ///  
        ///  Return <c>false</c>, if one document window refuses to close.
        /// </summary>
        public bool QueryCloseAllDocuments()
        {
            // The snapshot array is sized once, from the window count at entry.
            Window[] windows = new Window[Windows.Count];

            while (true)
            {
                // The while loop runs only once, because its body always ends in break.
                Windows.CopyTo(windows, 0);

                // The Windows property of the application is changed each
                // time a window is created or destroyed, so we take a copy
                // before iterating the windows

                foreach (Window window in windows)
                {
                    if (window is DocumentWindow)
                    {
                        DocumentWindow docWindow = window as DocumentWindow;
                        int countBeforeClose = Windows.Count;
                        docWindow.Close();

                        // Check that the window has closed
                        if (Windows.Count == countBeforeClose)
                        {
                            break; // e.g. when user cancel a close operation, break and return false
                        }
                    }
                }

                break;
            }
            // Returns true only when no window of any kind remains, including windows that are not
            // DocumentWindows.
            return Windows.Count == 0;
        }

        /// <summary>
        /// Backing field for ExecuteInsteadOfExitingAction. When it is non-null, ExitMineTro runs it
        /// after the close-all instead of shutting down.
        /// </summary>
        private Action _executeInsteadOfExiting;

        /// <summary>
        /// Perform an Application restart.
        /// </summary>
        public void Restart()
        {
            // The flag must be set before ExitMineTro so that OnExit sees it and starts the
            // relaunch.
            _isRestarting = true;
            ExitMineTro(5);
        }

        /// <summary>
        /// Indicates the application is to be restarted.
        /// </summary>
        private bool _isRestarting;

        private void InitializeMineTro()
        {
            LocalizeManager.Initialize();
            
            System.Windows.Application app = Current;
            // With explicit shutdown, closing the last window does not end the process. Ending it
            // goes through ExitMineTro or GlobalExceptionHandler.ShutdownApplication.
            app.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
            GlobalExceptionHandler.Initialize();
            ShellIntegration.SetApplicationId();
            Licenser.LicenseKey = "XCEED-DATAGRID-LICENSE-KEY";
            LicenseManager.RegisterStatusProvider();
            NetworkUtility._performNetworkAccessWithProxyAuthentication = NetworkHelper.PerformNetworkAccessWithProxyAuthentication;
            // Registers the handler that receives arguments passed on by another instance.
            SingleInstanceApplicationHelper.ArgsSend = MyProcessStartedOrArgsSend;

            #region override commands InputGestures

            // Override Command Bindings with preferred keyboard shortcuts

            ApplicationCommands.Close.InputGestures.Add(new KeyGesture(Key.W, ModifierKeys.Control));

            // Add appends to each command's existing gestures, so the built-in shortcuts keep
            // working alongside these.
            ApplicationCommands.SaveAs.InputGestures.Add(new KeyGesture(Key.F12));
            ApplicationCommands.Open.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Control));
            ApplicationCommands.Save.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));
            ApplicationCommands.New.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control));

            ApplicationCommands.Find.InputGestures.Add(new KeyGesture(Key.F3));

            ApplicationCommands.Delete.InputGestures.Add(new KeyGesture(Key.Back));

            ApplicationCommands.Print.InputGestures.Add(new KeyGesture(Key.P, ModifierKeys.Alt | ModifierKeys.Control));

            EditingCommands.ToggleBold.InputGestures.Add(new KeyGesture(Key.B, ModifierKeys.Control));
            EditingCommands.ToggleItalic.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Control));
            EditingCommands.ToggleUnderline.InputGestures.Add(new KeyGesture(Key.U, ModifierKeys.Control));

            NavigationCommands.IncreaseZoom.InputGestures.Add(new KeyGesture(Key.OemPlus, ModifierKeys.Control));
            NavigationCommands.DecreaseZoom.InputGestures.Add(new KeyGesture(Key.OemMinus, ModifierKeys.Control));

            #endregion

            // The data, resource and font providers start after the gestures and licensing are set
            // up.
            DataProvider.Initialize();
            ResourceManager.Initialize();
            FontListProvider.Instance.Initialize();   
        }
    }
}
