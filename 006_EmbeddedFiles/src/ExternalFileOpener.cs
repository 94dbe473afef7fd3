/*
 * Copies a document's embedded resource into a per-application temporary folder, opens the copy
 * through the shell, and records it so that a later request for the same document and resource
 * reopens that copy. Two static collections are shared: _openFiles holds copies already opened,
 * and Processes holds files currently being copied or launched, registered through OpenFileScope.
 * A FileSystemWatcher starts the first time LocalFolder is read. It marks an opened copy as
 * changed when its file changes, but ignores paths still listed in Processes, so the copy and
 * launch steps are not counted as edits.
 */
using System;

using System.Collections.Generic;
using System.IO;
using System.Linq;
using MineTro.Data;
using MineTro.Data.Resources;
using MineTro.Extensibility.ObjectModel;
using MineTro.Gui.Controls;
using MineTro.Utils;

[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
internal static class ExternalFileOpener
{
    #region Private Methods

    private static void ShellExecuteAndWait(OpenedFile file)
    {
        using (BeginOpenScope(file))
        {
            Shell.ExecuteShell(file.LocalPath, null, false);
        }
    }

    #endregion

    private static HashSet<OpenedFile> _openFiles =new HashSet<OpenedFile>();
    /// <summary>
    /// Entries are added when a scope starts and removed when it is disposed; because this is a
    /// List, a file registered twice stays ignored until both scopes are disposed.
    /// </summary>
    private static readonly List<OpenedFile> Processes = new List<OpenedFile>();

    internal static OpenFileScope BeginOpenScope(OpenedFile file)
    {
        return new OpenFileScope(file);
    }

    /// <summary>
    /// Keeps its file in Processes for the lifetime of a using block, so watcher_Changed skips
    /// change events for that path during the block.
    /// </summary>
    internal class OpenFileScope : IDisposable
    {
        private OpenedFile _process;

        internal OpenFileScope(OpenedFile process)
        {
            _process = process;
            lock (Processes) Processes.Add(process);
        }

        public void Dispose()
        {
            lock (Processes) Processes.Remove(_process);
        }
    }

    internal static void ForgetOpenedFile(OpenedFile file)
    {
        lock (_openFiles) _openFiles.Remove(file);
    }

    internal static IEnumerable<OpenedFile> FindOpenedFiles(IDocument document)
    {
        return _openFiles.Where(o => o.Document == document);
    }

    public static void OpenEmbeddedFile(IDocument document, string resourceId)
    {
        // The match is by document reference and resource id; an existing copy is launched again
        // without being copied a second time.
        OpenedFile file = _openFiles.FirstOrDefault(o => o.Document == document && o.ResourceId == resourceId);
        if (file != null)
        {
            ShellExecuteAndWait(file);
            return;
        }

        Resource resource = ResourceManager.GetResourceWithId(resourceId);
        string fileName = Path.GetFileName(resource.OriginalFilename);
        string sourcePath = ResourceManager.GetResourcePath(resourceId);
        string localPath = Path.Combine(LocalFolder, fileName);
        // When a file with that name already exists, the path moves to a new folder named from
        // LocalFolder, a looked-up string and a fresh Guid, keeping the original file name; the
        // loop repeats until the path is free.
        while (File.Exists(localPath))
        {
            localPath = Path.Combine(LocalFolder + EmbeddedStringTable.LookupString(17154) + Guid.NewGuid(), fileName);
        }

        file = new OpenedFile
        {
            Document = document,
            ResourceId = resourceId,
            LocalPath = localPath
        };

        // If the user declines, nothing is copied and the file is not recorded.
        if (!OpenLinkWarningMessage.QueryOpenLink(Path.GetFileName(localPath)))
            return;

        using (BeginOpenScope(file))
        {
            if (!Directory.Exists(Path.GetDirectoryName(localPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(localPath));
            }
            // The copy does not overwrite; it runs inside a scope so the watcher ignores the write
            // to localPath.
            File.Copy(sourcePath, localPath, false);
        }

        ShellExecuteAndWait(file);
        // The file is recorded only after the copy and launch return, so an exception in either
        // leaves it unrecorded.
        lock (_openFiles) _openFiles.Add(file);
    }

    internal class OpenedFile
    {
        private IDocument _document;
        private string _resourceId;
        private string _localPath;
        private bool _hasChanged;

        public IDocument Document
        {
            get { return _document; }
            set { _document = value; }
        }

        public string ResourceId
        {
            get { return _resourceId; }
            set { _resourceId = value; }
        }

        public string LocalPath
        {
            get { return _localPath; }
            set { _localPath = value; }
        }

        public bool HasChanged
        {
            get { return _hasChanged; }
            set { _hasChanged = value; }
        }
    }

    public static string LocalFolder
    {
        get
        {
            if (_rootPath == null)
            {
                // Computed once and cached: the local app path, then "Temp Files", then the entry
                // assembly's file name without extension.
                _rootPath = Path.Combine(MineTro.Utils.IO.Path.GetLocalAppPath(),
                                                $@"Temp Files\{Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location)}");
                // Runs only inside the null check, so one watcher is created; _rootPath is already
                // set, so LocalFolder reads inside StartWatching do not come back here.
                StartWatching();
            }
            return _rootPath;
        }
    }

    private static void StartWatching()
    {
        if (!Directory.Exists(LocalFolder))
        {
            Directory.CreateDirectory(LocalFolder);
        }
        FileSystemWatcher watcher = new FileSystemWatcher(LocalFolder);
        // Subdirectories are included so copies placed in the Guid-named folders are also watched.
        watcher.IncludeSubdirectories = true;
        watcher.EnableRaisingEvents = true;
        _watcher = watcher;
        _watcher.Changed+= watcher_Changed;
    }

    static void watcher_Changed(object sender, FileSystemEventArgs e)
    {
        // The list is copied to an array under the lock before searching; a path still being
        // copied or launched is ignored.
        lock (Processes) if (Processes.ToArray().Any(open => open.LocalPath==e.FullPath)) return;
        switch (e.ChangeType)
        {
            case WatcherChangeTypes.Changed:
                OpenedFile file;
                lock (_openFiles) file = _openFiles.FirstOrDefault(open=>open.LocalPath == e.FullPath);
                if(file!=null)
                    file.HasChanged = true;
                break;
        }
    }

    private static FileSystemWatcher _watcher;
    private static string _rootPath;
}
