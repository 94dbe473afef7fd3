/*
 * Checks for, downloads and schedules program updates, shows version information, and passes
 * document lifecycle events from the DocumentManager to plug-ins. Update work runs through an
 * UpdateChecker whose events are wired to small state or handler objects. A modal progress window
 * is shown only when the user is not in silent or install-on-exit mode.
 * App.ExecuteInsteadOfExitingAction is shared state: once an update path sets it, a later check
 * stops early, and the exit path runs that action instead of exiting. Closing a changed or
 * restored document first asks the user whether to save, and can cancel before plug-ins see
 * DocumentClosing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using DevComponents.WpfRibbon;

using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using MineTro.Gui.View;
using MineTro.Gui.ViewModel;
using MineTro.Gui.Printing;
using MineTro.MainApplication.Update;
using MineTro.Search;
using MineTro.Utils;


namespace MineTro.MainApplication
{
    #region DocumentWindow

/// <summary>
/// Interaction logic for DocumentWindow.xaml
/// </summary>
public partial class DocumentWindow : RibbonWindow, IApplicationContext, ISelectionService, IColorSetProvider, IFontSetProvider,
                               IPluginHost, IUIProvider, ISearchResultNavigator, INotifyPropertyChanged
{
    #region Fields

    /// <summary>
    /// The filter uses the file dialog syntax of a display text, a pipe, then the wildcard pattern.
    /// </summary>
    private const string MineTroFileFilter = "MineTro 5|*.nm5";
    private const double DefaultZoomScale = 1.0;
    private const double DefaultPanelWidth = 120.0;

    public static readonly DependencyProperty IsPresentationModeProperty;

    private volatile bool isCheckingForUpdates;
    private IList<NMCommandBinding> commandBindingList = new List<NMCommandBinding>();
    private Dictionary<UIArea, List<IGuiCommand>> commandsByArea;
    private List<IGuiCommand> guiCommands;
    private MapView themeEditorMapView;
    private bool isThemeEditorVisible;
    private Theme currentTheme;
    private List<IFileConverter> importConverters;
    private List<IFileConverter> exportConverters;
    private List<ISidePanel> sidePanels;
    private SidePanel activeSidePanel;
    private bool isChromeHidden;
    private bool isCursorAutoHide;
    private DispatcherTimer cursorIdleTimer;
    private Point lastMousePosition;
    private SidePanel pendingSidePanel;
    private bool wasPresentationPanelShown;
    private MineTro.Gui.Presentation.SlideList slideList;
    private static int displayRequestCount;
    private static SessionState cachedSessionState;
    private MineTro.Gui.Printing.PrintDialog printDialog;
    private static List<DocumentWindow> openWindows;
    private static DocumentWindow activeWindow;
    private static bool firstActivation;
    private bool initialized;
    private Window floatingWindow;
    private bool isLoaded;
    private bool isSidePanelRefreshing;
    private DocumentManager documentManager;
    private EventHandler<DocumentSavedEventArgs> documentSaved;
    private EventHandler contextClosedHandler;
    private EventHandler commandsChanged;
    private EventHandler isContextActiveChangedHandler;
    private EventHandler selectedTopicNodesChangedHandler;
    private EventHandler<TopicNodeVisualEventArgs> initializeTopicNodeVisualHandler;
    private EventHandler statusChanged;
    private EventHandler selectedMapsChangedHandler;
    private EventHandler themeEditorUpdatedHandler;

    #endregion

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #region Update Action

    /// <summary>
    /// Passing true for silent sets IsCancelled, which suppresses the progress window and the
    /// failure handler, so errors go unreported while an available update still reaches
    /// HandleUpdateResult.
    /// </summary>
    internal void CheckForUpdates(bool silent)
    {
        var state = new CheckUpdateState();
        state.IsCancelled = silent;
        state.Owner = this;

        // StartUpdateDownload and ScheduleInstallOnExit set this action, so a non-null value means
        // an update is already pending and no new check is started.
        if (((App) Application.Current).ExecuteInsteadOfExitingAction != null)
        {
            if (!state.IsCancelled)
                MessageBox.Show(this, LocalizeStringExtension.Localize("You are running the most recent version of MineTro."), LocalizeStringExtension.Localize(StringTable.LookupString(40083)));
            return;
        }

        var checker = new UpdateChecker();
        state.ProgressWindow = null;
        if (!state.IsCancelled)
            state.ProgressWindow = CreateUpdateProgressWindow(checker);

        // The result handler is always attached, but the error handler only in interactive mode.
        checker.UpdateAvailable += state.HandleUpdateResult;

        if (!state.IsCancelled)
            checker.Failed += state.HandleUpdateError;

        // Handlers are attached before the check starts, so any result raised from within this
        // call still reaches them.
        checker.CheckForUpdates(state.IsCancelled);

        // ShowDialog blocks this method until the window closes, and the checker's Progress event
        // keeps updating the window meanwhile.
        if (state.ProgressWindow != null)
            state.ProgressWindow.ShowDialog();
    }

    private void ShowAboutDialog()
    {
        string message = string.Format(StringTable.LookupString(40099),
                                       LocalizeStringExtension.Localize(StringTable.LookupString(40104)),
                                       LocalizeStringExtension.Localize(StringTable.LookupString(40135)).FormatWith(AppInfo.AssemblyVersion.ToString(3)));
        MessageBox.Show(Application.Current.MainWindow, message, LocalizeStringExtension.Localize(StringTable.LookupString(40083)));
    }

    /// <summary>
    /// The handler keeps the manifest and owner so that each button of the update dialog can route
    /// to a handler method working on that release.
    /// </summary>
    private void ShowUpdateAvailable(UpdateManifest manifest)
    {
        var handler = new LinkMenuHandler();
        handler.Release = manifest;
        handler.Owner = this;

        // A non-empty Channel is shown in its own message box before the update dialog opens.
        if (!string.IsNullOrEmpty(handler.Release.Channel))
            MessageBox.Show(handler.Release.Channel);

        var dialog = UpdateChecker.CreateUpdateWindow(handler.Release);

        dialog.Owner = Application.Current.MainWindow;
        dialog.Icon = dialog.Owner.Icon;

        dialog.InstallNowClicked += handler.InstallRelease;
        dialog.InstallWhenExitClicked += handler.InstallReleaseAndClose;
        dialog.MoreInfoClicked += handler.OpenReleaseWebsite;
        dialog.ShowDialog();
    }

    /// <summary>
    /// Shows the update window.
    /// </summary>
    /// <param name="manifest">The release to download.</param>
    /// <param name="installOnExit">Indicates if the update should be done on application shutdown.</param>
    private void StartUpdateDownload(UpdateManifest manifest, bool installOnExit)
    {
        // When installOnExit is true, no progress window is created and the download runs without
        // a visible dialog.
        var handler = new ClosingHandler();
        handler.IsCloseRequested = installOnExit;
        handler.Owner = this;
        handler.Loader = new UpdateChecker();
        handler.ProgressWindow = null;

        if (!handler.IsCloseRequested)
            handler.ProgressWindow = CreateUpdateProgressWindow(handler.Loader);

        // Download failures always go to OnUpdateDownloadFailed, whether or not a progress window
        // exists.
        handler.Loader.Failed += OnUpdateDownloadFailed;
        handler.Loader.Downloaded += handler.HandleLoadCompleted;

        // The exit action is replaced before the download starts, so an exit requested while the
        // download runs calls OnExitDuringUpdateDownload instead of shutting down.
        if (handler.IsCloseRequested)
            ((App) Application.Current).ExecuteInsteadOfExitingAction = OnExitDuringUpdateDownload;

        handler.Loader.StartDownload(manifest);

        if (handler.ProgressWindow != null)
            handler.ProgressWindow.ShowDialog();
    }

    /// <summary>
    /// Lets the downloaded update be installed when the application
    /// is about to exit.
    /// </summary>
    /// <param name="loader">The update checker.</param>
    /// <param name="filePath">The downloaded file.</param>
    private static void ScheduleInstallOnExit(UpdateChecker loader, string filePath)
    {
        // The state object holds the checker and file path until exit, and assigning its
        // RequestOpen overwrites any earlier exit action, such as the one set during a download.
        var state = new InstallOnExitState();
        state.Loader = loader;
        state.FilePath = filePath;

        ((App) Application.Current).ExecuteInsteadOfExitingAction = state.RequestOpen;
    }

    /// <summary>
    /// Shows the download progression.
    /// </summary>
    private static UpdateProgressWindow CreateUpdateProgressWindow(UpdateChecker checker)
    {
        // The window takes its first values from the checker's current status, and later changes
        // arrive through the Progress event.
        var state = new ProgressWindowState();
        var owner = Application.Current.MainWindow;
        state.ProgressWindow = new UpdateProgressWindow
                                   {
                                      Owner = owner,
                                      Icon = owner != null ? owner.Icon : null
                                   };
        // A null ProgressPercent gives SetProgress(message, 0, false), and 40 gives
        // SetProgress(message, 40, true), so the third argument tells whether a real percentage is
        // known.
        state.ProgressWindow.SetProgress(checker.StatusMessage, checker.ProgressPercent ?? 0, checker.ProgressPercent.HasValue);
        checker.Progress += state.HandleProgressChanged;

        return state.ProgressWindow;
    }

    #endregion

	#region IApplicationContext Members

	/// <summary>
	/// Get and set go straight to the DocumentManager, and the setter's cast turns an IDocument
	/// that is not a Document into null.
	/// </summary>
	public IDocument Document
    {
        get { return DocumentManager.Document; }
        set { DocumentManager.Document = value as Document; }
    }

	public event EventHandler<DocumentEventArgs> DocumentLoaded;

    /// <summary>
    /// PropertyChanged for Document is raised even when no plug-in is subscribed, so bindings on
    /// Document refresh after each load.
    /// </summary>
    internal void RaiseDocumentLoaded(IDocument doc)
    {
        if (DocumentLoaded != null)
        {
            DocumentLoaded(this, new DocumentEventArgs(doc));
        }
        OnPropertyChanged("Document");
    }

	public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

    #region http://msdn.microsoft.com/en-us/library/windows/desktop/aa373208(v=vs.85).aspx

    /// <summary>
    /// Enables an application to inform the system that it is in use, thereby preventing the system from entering
    /// sleep or turning off the display while the application is running.
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa373208(v=vs.85).aspx
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);

    #endregion

    /// <summary>
    /// Gets or sets a value indicating whether the associated document has been restored since the last save operation.
    /// </summary>
    public bool HasBeenRestored
    {
        get { return DocumentManager.HasBeenRestored; }
        set { DocumentManager.HasBeenRestored = value; }
    }

    /// <summary>
    /// The prompt appears only when licensed, when the document is a Document, and when it has
    /// changes or was restored, and the non-short-circuit | gives the same result as || here.
    /// </summary>
    internal void HandleDocumentClosing(DocumentClosingEventArgs e)
    {
        Document document = Document as Document;

        // Give chance to the user to save his document in the if she has
        // made changes since the last save operation.
        if (LicenseManager.IsLicensed && document != null && (document.HasChanges | HasBeenRestored))
        {
            // The window is activated first so the message box appears over the document being
            // closed.
            if (IsActive == false)
                Activate();

            MessageBoxResult result = MessageBox.Show(this, LocalizeStringExtension.Localize("Do you want to save changes?"),
                                                      "Message",
                                                      MessageBoxButton.YesNoCancel,
                                                      MessageBoxImage.Warning);
            switch (result)
            {
                case MessageBoxResult.Yes:
                case MessageBoxResult.OK:
                    // A save that fails or is cancelled also cancels the close, so unsaved changes
                    // are kept.
                    if (SaveDocumentInteractive() == false)
                    {
                        e.Cancel = true;
                        return;
                    }
                    break;
                case MessageBoxResult.No:
                    break;
                // Cancel, or closing the message box without a choice, cancels the close.
                default:
                    e.Cancel = true;
                    return;
            }
        }

        // Plug-ins get DocumentClosing only when the save prompt did not cancel the close.
        if (DocumentClosing != null)
        {
            DocumentClosing(this, e);
        }
    }

	public event EventHandler<DocumentEventArgs> DocumentClosed;

    internal void RaiseDocumentClosed(IDocument doc)
    {
        if (DocumentClosed != null)
        {
            DocumentClosed(this, new DocumentEventArgs(doc));
        }

        // The restored flag is cleared after subscribers run, so handlers still see the value it
        // had before closing.
        HasBeenRestored = false;
    }

	public event EventHandler<DocumentEventArgs> DocumentCreated;

    /// <summary>
    /// Unlike RaiseDocumentLoaded, this raises no property change for Document.
    /// </summary>
    internal void RaiseDocumentCreated(IDocument doc)
    {
        if (DocumentCreated != null)
        {
            DocumentCreated(this, new DocumentEventArgs(doc));
        }
    }

	public event EventHandler<DocumentSavingEventArgs> DocumentSaving;

	internal void RaiseDocumentSaving(DocumentSavingEventArgs e)
	{
		DocumentSaving.RaiseEvent(this, e);
	}

	#endregion
}

#endregion

}
