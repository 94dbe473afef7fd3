using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using MineTro;
using MineTro.Common;
using MineTro.ErrorReporting;
using MineTro.MainApplication;
using MineTro.MainApplication.Update;
using MineTro.Utils;
using MineTro.Utils.IO;
using File = System.IO.File;
using Path = System.IO.Path;

/// <summary>
/// Update manager.
/// </summary>
internal class UpdateChecker
{
    #region Update Availalbe

    /// <summary>
    /// Occurs when [update available].
    /// </summary>
    public event EventHandler<GenericEventArgs<UpdateManifest>> UpdateAvailable;

    /// <summary>
    /// Occurs when checking for or downloading an update fails.
    /// </summary>
    public event EventHandler<GenericEventArgs<Exception>> Failed;

    /// <summary>
    /// Occurs when an update has been downloaded.
    /// </summary>
    public event EventHandler<DownloadedEventArgs> Downloaded;

    /// <summary>
    /// Called when the state of the update changes
    /// </summary>
    public event EventHandler<ProgressEventArgs> Progress;

    /// <summary>
    /// Create an update window for the given update
    /// </summary>
    public static UpdateAvailableWindow CreateUpdateWindow(UpdateManifest update)
    {
        return new UpdateAvailableWindow
        {
            NewVersion = StringTable.LookupString(47681).FormatWith(update.Major, update.Minor, update.Build),
            DownloadSize = update.Revision <= 0
                               ? null
                               : StringTable.LookupString(47701).FormatWith(update.Revision / 1024d / 1024d),
            IsMoreInfoEnabled = !String.IsNullOrEmpty(update.ReleaseNotes)
        };
    }

    /// <summary>
    /// Check for update
    /// </summary>
    public void CheckForUpdates(bool showNetworkError = true)
    {
        // If there is no net connection available, don't attempt to do auto-update checks
        // reduces noise on app exit.
        if (showNetworkError)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return;
            }
        }
        else
        {
            if (!App.IsNetworkConnectionAvailable())
            {
                return;
            }
        }

        ThreadPool.QueueUserWorkItem(CheckForUpdateCallback);
    }

    /// <summary>
    /// Thread pool entry point for the update check
    /// </summary>
    private void CheckForUpdateCallback(object state)
    {
        CheckForUpdateInternal();
    }

    /// <summary>
    /// Check if an update is available and raise an event with the version info
    /// </summary>
    private void CheckForUpdateInternal()
    {
        try
        {
            UpdateManifest versionInfo = GetUpdateInfo();
            UpdateAvailable.RaiseEvent(this, new GenericEventArgs<UpdateManifest>(versionInfo));
        }
        catch (Exception ex)
        {
            Failed.RaiseEvent(this, new GenericEventArgs<Exception>(ex));
        }
    }

    /// <summary>
    /// Asynchronously downloads an update
    /// </summary>
    public void StartDownload(UpdateManifest update)
    {
        ThreadPool.QueueUserWorkItem(obj => PerformUpdateInternal(update));
    }

    /// <summary>
    /// Get the latest update info
    /// </summary>
    private UpdateManifest GetUpdateInfo()
    {
        String status = LocalizeStringExtension.Localize(StringTable.LookupString(47707));
        SetUpdateState(status, null);

        // Determine the update location
        String productVersionId = AppInfo.MineTroProductVersionId.ToLower();
        Version currentVersion = AppInfo.AssemblyVersion;

        // Get the version from the net and construct a VersionInfo
        Uri uri = new Uri(StringTable.LookupString(47742).FormatWith(productVersionId));
        Func<NetworkCredential, object> versionGet = networkCredential =>
        {
            WebClient client = new WebClient();
            client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Revalidate);

            if (networkCredential != null)
            {
                client.Proxy.Credentials = networkCredential;
            }

            using (var tf = new TemporaryFile())
            {
                client.DownloadFile(uri, tf.Path);
                return File.ReadAllText(tf.Path);
            }
        };

        String fileText = null;
        try
        {
            fileText = NetworkHelper.PerformNetworkAccessWithProxyAuthentication(versionGet, uri) as String;
        }
        catch (Exception ex)
        {
            if (ex is WebException)
            {
                WebException wex = ex as WebException;
                String authHeader = wex.Response != null
                                        ? wex.Response.Headers[StringTable.LookupString(47804)]
                                        : null;
                if (authHeader == StringTable.LookupString(47815))
                {
                    throw new ApplicationException(StringTable.LookupString(47811), ex);
                }
            }
            throw;
        }

        var info = new UpdateManifest(fileText);

        // Return the info only if it is newer than the running version
        return info.IsNewerThan(currentVersion) &&
               !String.Equals(productVersionId, info.Title, StringComparison.OrdinalIgnoreCase)
                   ? info
                   : null;
    }

    /// <summary>
    /// Download an update 
    /// </summary>
    private void PerformUpdateInternal(UpdateManifest info)
    {
        try
        {
            var fileLocation = DownloadUpdateFile(info);
            Downloaded.RaiseEvent(this, new DownloadedEventArgs(fileLocation));
        }
        catch (Exception ex)
        {
            Failed.RaiseEvent(this, new GenericEventArgs<Exception>(ex));
        }
    }

    /// <summary>
    /// Downloads the update file to a local directory
    /// </summary>
    private String DownloadUpdateFile(UpdateManifest info)
    {
        // Stream the file from net to local hard drive
        var webFileLocation = info.Link;
        var locationToSave = Path.Combine(Path.GetTempPath(), Path.GetFileName(webFileLocation.ToString()));
        using (Stream saveToFileStream = File.Create(locationToSave))
        {
            String status = LocalizeStringExtension.Localize(StringTable.LookupString(47825));
            SetUpdateState(status, null);

            WebResponse webResponse = GetWebResponse(webFileLocation);
            using (Stream sourceStream = webResponse.GetResponseStream())
            {
                // Get the file size if we can
                long webFileSize;
                try
                {
                    webFileSize = webResponse.ContentLength;
                }
                catch
                {
                    webFileSize = 0;
                }

                // If we have a known content length, report progress as we are downloading.
                // else just copy the data to the local disk
                if (webFileSize <= 0)
                {
                    SetUpdateState(status, null);

                    // Copy From Net To Local
                    StreamHelper.Copy(sourceStream, saveToFileStream);
                }
                else
                {
                    using (
                        WriteProgressStream progressStream = new WriteProgressStream(saveToFileStream, webFileSize)
                        )
                    {
                        progressStream.ProgressChanged +=
                            (sender, eventArgs) => SetUpdateState(status, eventArgs.ProgressPercentage);

                        // Copy From Net To Local
                        StreamHelper.Copy(sourceStream, progressStream);
                    }
                }
            }
        }
        return locationToSave;
    }

    /// <summary>
    /// Gets the web response.
    /// </summary>
    /// <param name="webFileLocation">The web file location.</param>
    private WebResponse GetWebResponse(String webFileLocation)
    {
        Func<NetworkCredential, object> networkAction = networkCredential =>
        {
            // Make a request 
            WebRequest request = WebRequest.Create(webFileLocation);
            request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Revalidate);
            request.Proxy.Credentials = networkCredential;
            return request.GetResponse();
        };
        return NetworkHelper.PerformNetworkAccessWithProxyAuthentication(networkAction, new Uri((webFileLocation))) as WebResponse;
    }
    #endregion

    #region Launch Installer
    #region Update State

    /// <summary>
    /// Sets the update state
    /// </summary>
    private void SetUpdateState(String updateProgress, double? percentage = null)
    {
        StatusMessage = updateProgress;
        ProgressPercent = percentage;
        Progress.RaiseEvent(this, new ProgressEventArgs(updateProgress, percentage));
    }

    /// <summary>
    /// The update text.
    /// </summary>
    private String _updateText;

    /// <summary>
    /// The update text
    /// </summary>
    public String StatusMessage
    {
        get { return _updateText; }
        private set
        {
            _updateText = value;
        }
    }

    /// <summary>
    /// The update progress.
    /// </summary>
    private double? _updateProgress;

    /// <summary>
    /// The progress of the update between 0.0 and 100.0.
    /// </summary>
    public double? ProgressPercent
    {
        get { return _updateProgress; }
        private set
        {
            _updateProgress = value;
        }
    }

    #endregion

    #region Launch Installer

    /// <summary>
    /// Runs the given installer file. If runSilent is true then the installer
    /// will be run in silent mode, with no UI.
    /// </summary>
    /// <param name="file">The file containing the installer</param>
    /// <param name="runSilent">True if the file should be run with no UI</param>
    public void LaunchInstaller(String file, bool runSilent)
    {
        SetUpdateState(LocalizeStringExtension.Localize(StringTable.LookupString(47851)), 100);

        try
        {
            String extension = Path.GetExtension(file);
            if (String.Equals(extension, StringTable.LookupString(48384), StringComparison.OrdinalIgnoreCase))
            {
                Shell.ExecuteShell(file, null, false);
                return;
            }

            String contents = StringTable.LookupString(48397).FormatWith(file);

            if (runSilent)
            {
                contents += StringTable.LookupString(48436).FormatWith(Assembly.GetEntryAssembly().Location);
            }
            String batFile = Path.Combine(Path.GetTempPath(), file + StringTable.LookupString(48440));
            File.WriteAllText(batFile, contents);

            // Always run the updater silently
            Shell.ExecuteShell(batFile, null, false, true);
        }
        finally
        {
            GlobalExceptionHandler.ShutdownApplication(10);
        }
    }
    #endregion

    #endregion

    /// <summary>
    /// Event data for a finished download
    /// </summary>
    public class DownloadedEventArgs : EventArgs
    {
        private String _path;

        public DownloadedEventArgs(String path)
        {
            Path = path;
        }

        /// <summary>
        /// The local path of the downloaded file
        /// </summary>
        public String Path
        {
            get { return _path; }
            private set { _path = value; }
        }
    }

    /// <summary>
    /// Event data for a change of the update state
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        private String _status;
        private double _percent;
        private bool _hasPercent;

        public ProgressEventArgs(String status, double? percent)
        {
            Status = status;
            if (percent.HasValue)
            {
                HasPercent = true;
                Percent = percent.Value;
            }
        }

        /// <summary>
        /// The status text
        /// </summary>
        public String Status
        {
            get { return _status; }
            private set { _status = value; }
        }

        /// <summary>
        /// The progress between 0.0 and 100.0
        /// </summary>
        public double Percent
        {
            get { return _percent; }
            private set { _percent = value; }
        }

        /// <summary>
        /// True if a progress value is known
        /// </summary>
        public bool HasPercent
        {
            get { return _hasPercent; }
            private set { _hasPercent = value; }
        }
    }
}
