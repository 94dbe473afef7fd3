using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using MineTro.MediaLibrary.Data;
using MineTro.Utils.IO.Compression;
using MineTro.Utils.Logging;

namespace MineTro.MediaLibrary
{
    /// <summary>
    /// Reads the manifest of the libraries that the server offers, lists those that are not
    /// installed or that stand in a newer version, and installs them into the library folder.
    /// Both run in the background; the events are raised when they are done.
    /// </summary>
    public class MediaLibraryInstallUpdateViewModel : INotifyPropertyChanged
    {
        private readonly ObservableCollection<ManifestLibraryDescription> _libraries = new ObservableCollection<ManifestLibraryDescription>();
        private readonly string _libraryFolder;
        private string _status;

        /// <param name="libraryFolder">The folder the libraries are installed in.</param>
        public MediaLibraryInstallUpdateViewModel(string libraryFolder)
        {
            _libraryFolder = libraryFolder;
            ManifestUrl = Properties.Settings.Default.ManifestUrl;
        }

        /// <summary>
        /// Raised when the manifest offers a newer version of an installed library.
        /// </summary>
        public event EventHandler UpdateAvailable;

        /// <summary>
        /// Raised when the listed libraries are installed.
        /// </summary>
        public event EventHandler InstallationComplete;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the address of the manifest; the setting by default.
        /// </summary>
        public string ManifestUrl { get; set; }

        /// <summary>
        /// Gets the libraries that can be installed.
        /// </summary>
        public ObservableCollection<ManifestLibraryDescription> Libraries
        {
            get { return _libraries; }
        }

        public string Status
        {
            get { return _status; }
            private set
            {
                _status = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Status"));
                }
            }
        }

        public void CheckForUpdateAsync()
        {
            Status = "Loading the list of libraries...".Localize();
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) => e.Result = LoadOffer(ManifestUrl, _libraryFolder);
            worker.RunWorkerCompleted += (sender, e) =>
                {
                    if (e.Error != null)
                    {
                        Logger.Shared.Log(LogSeverity.Warning, "Loading the media library manifest.", e.Error);
                        Status = "The list of libraries could not be loaded.".Localize();
                        return;
                    }

                    _libraries.Clear();
                    foreach (var library in (IEnumerable<ManifestLibraryDescription>) e.Result)
                    {
                        _libraries.Add(library);
                    }

                    if (_libraries.Any(library => library.IsUpdate) && UpdateAvailable != null)
                    {
                        UpdateAvailable(this, EventArgs.Empty);
                    }

                    Status = _libraries.Count == 0 ? "All libraries are installed.".Localize() : null;
                };
            worker.RunWorkerAsync();
        }

        public void InstallAsync()
        {
            Status = "Installing...".Localize();
            var libraries = _libraries.ToList();
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) => Install(ManifestUrl, libraries, _libraryFolder);
            worker.RunWorkerCompleted += (sender, e) =>
                {
                    if (e.Error != null)
                    {
                        Logger.Shared.Log(LogSeverity.Warning, "Installing media libraries.", e.Error);
                        Status = "The libraries could not be installed.".Localize();
                        return;
                    }

                    _libraries.Clear();
                    Status = null;
                    if (InstallationComplete != null)
                    {
                        InstallationComplete(this, EventArgs.Empty);
                    }
                };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// The libraries of the manifest that are not installed, or installed in an older version.
        /// </summary>
        private static List<ManifestLibraryDescription> LoadOffer(string manifestUrl, string libraryFolder)
        {
            Manifest manifest;
            using (var file = new MineTro.Utils.IO.TemporaryFile())
            {
                using (var client = new WebClient())
                {
                    client.DownloadFile(manifestUrl, file.Path);
                }

                manifest = Manifest.FromFile(file.Path);
            }

            var installed = InstalledVersions(libraryFolder);
            var offer = new List<ManifestLibraryDescription>();
            foreach (var library in manifest.Libraries)
            {
                int version;
                library.IsUpdate = installed.TryGetValue(library.Id, out version);
                if (!library.IsUpdate || version < library.Version)
                {
                    offer.Add(library);
                }
            }

            return offer;
        }

        private static Dictionary<string, int> InstalledVersions(string libraryFolder)
        {
            var versions = new Dictionary<string, int>();
            if (Directory.Exists(libraryFolder))
            {
                foreach (var file in Directory.GetFiles(libraryFolder, @"*.manifest", SearchOption.AllDirectories))
                {
                    // Only the library's own attributes are read, not its elements.
                    using (var reader = XmlReader.Create(file))
                    {
                        reader.MoveToContent();
                        versions[reader.GetAttribute("id")] = XmlConvert.ToInt32(reader.GetAttribute("version"));
                    }
                }
            }

            return versions;
        }

        private static void Install(string manifestUrl, IEnumerable<ManifestLibraryDescription> libraries, string libraryFolder)
        {
            foreach (var library in libraries)
            {
                using (var archive = new MineTro.Utils.IO.TemporaryFile())
                {
                    using (var client = new WebClient())
                    {
                        client.DownloadFile(new Uri(new Uri(manifestUrl), library.FullInstallUrl), archive.Path);
                    }

                    Zip.Extract(archive.Path, Path.Combine(libraryFolder, library.Id));
                }
            }
        }
    }
}
