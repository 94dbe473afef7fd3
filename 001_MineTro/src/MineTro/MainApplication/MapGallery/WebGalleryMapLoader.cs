/*
 * Provides a gallery of downloadable documents. It keeps a cached copy of the gallery metadata XML
 * on local disk and, on a background thread, checks a remote version file. When the remote version
 * is higher, it downloads the newer metadata, replacing the cache. The constructor first
 * deserializes any cached metadata so the gallery is usable at once, then starts the remote check.
 * A successful update deletes cached documents and images whose entries vanished or changed hash,
 * then raises DataChanged on the dispatcher thread. Thumbnails and preview images are fetched
 * through two shared worker queues, cached in an images subfolder and handed to the caller's
 * callback on the dispatcher, while documents are downloaded on demand through a progress dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using MineTro.DocumentMetadata;
using MineTro.Extensibility;
using MineTro.Utils.Logging;
using MineTro.Utils.Threading;
using NetworkUtility = MineTro.Utils.NetworkUtility;

namespace MineTro.MainApplication.MapGallery
{
    /// <summary>
    /// As a DispatcherObject it is bound to the thread that creates it, and its Dispatcher is used
    /// to marshal events and image callbacks back to that thread.
    /// </summary>
    public class WebGalleryMapLoader : DispatcherObject, IGalleryMapLoader, IGalleryExtraInfomationProvider
    {
        /// <summary>
        /// The root element of this file must carry a numeric version attribute and a url attribute
        /// pointing at the full metadata XML, both read in LoadDataImpl.
        /// </summary>
        const String c_galleryversionurl = "https://downloads.gallery.example/app5/gallery/gallery_version.xml";

        /// <summary>
        /// Used for rendering thumbnails.
        /// </summary>
        static MultiWorkerQueue threadPool = new MultiWorkerQueue(3, DispatcherPriority.Normal);

        /// <summary>
        /// Used for rendering document preview images.
        /// </summary>
        static MultiWorkerQueue previewImagesPool = new MultiWorkerQueue(3, DispatcherPriority.Normal);

        /// <summary>
        /// Directory for caching gallery items.
        /// </summary>
        public static string LocalCacheDirectory
        {
            get
            {
                // Lives under the user's local application data folder and is created on each
                // access if missing, so callers can write into it without checking.
                String result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Gallery");
                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }
        /// <summary>
        /// Directory for caching gallery thumbnail images.
        /// </summary>
        public static string LocalCacheImageDirectory
        {
            get
            {
                // Nested inside the cache directory, so reading this property also creates the
                // parent folder if needed.
                String result = Path.Combine(LocalCacheDirectory, "images");
                if (!Directory.Exists(result))
                    Directory.CreateDirectory(result);
                return result;
            }
        }

        /// <summary>
        /// Returns the cached path, or shows a download dialog owned by the main window and returns
        /// null if Download reports failure; because it touches the main window it must run on the
        /// UI thread.
        /// </summary>
        public static String LoadDocument(documentinfo doc)
        {
            //Could be that the document is not downloaded yet. If it so, then ask the user to download it.
            String path = GetLocalPath(doc.url, false);
            if (!File.Exists(path))
            {
                DownloadDocumentProgress dlg = new DownloadDocumentProgress();
                dlg.Owner = Application.Current.MainWindow;
                if (dlg.Download(doc, path))
                    return path;
                else
                    return null;
            }
            else
                return path;
        }

        static String GetLocalPath(String url, bool isImage)
        {
            int index = url.LastIndexOf("/");
            string name = Path.GetFileName(url.Substring(index + 1));
            string dir = isImage ? LocalCacheImageDirectory : LocalCacheDirectory;
            return Path.Combine(dir, name);
        }

        void LoadDataFromFile()
        {
            // FileMode.Open throws when the file is absent; the constructor checks existence first
            // and catches any failure.
            using (FileStream s = new FileStream(LocalGalleryInfo, FileMode.Open))
            {
                XmlSerializer xmlser = new XmlSerializer(typeof(metadata));
                Data = (metadata)xmlser.Deserialize(s);
                // Categories are rewritten before IsDataLoaded is set, so the flag only turns true
                // on prepared data.
                RefreshData();
                IsDataLoaded = true;
            }
        }

        static String LocalGalleryInfo
        {
            get
            {
                return Path.Combine(LocalCacheDirectory, "gallery_version.xml");
            }
        }

        public WebGalleryMapLoader()
        {
            // A corrupt cache is discarded by clearing Data, so a later fetch failure is reported
            // through ErrorOccured instead of only being logged.
            if (File.Exists(LocalGalleryInfo))
            {
                try
                {
                    LoadDataFromFile();
                }
                catch (Exception e)
                {
                    Data = null;
                    Logger.Shared.Log(LogSeverity.Error, new object[] { "Failed to load cached gallery data:", e });
                }
            }

            // The remote check always starts, even when a cached copy was loaded.
            LoadData();
        }

        void LoadData()
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(LoadDataImpl)) { IsBackground = true }.Start();
        }

        void LoadDataImpl()
        {
            try
            {
                byte[] s = NetworkUtility.PerformNetworkAccessWithProxyAuthentication(net =>
                {
                    WebClient webclient = new WebClient();
                    webclient.Proxy.Credentials = net;
                    return webclient.DownloadData(new Uri(c_galleryversionurl));
                }, new Uri(c_galleryversionurl)) as byte[];
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities in the version file are not
                // fetched.
                doc.XmlResolver = null;
                using (MemoryStream ms = new MemoryStream(s))
                {
                    StreamReader sr = new StreamReader(ms);
                    doc.LoadXml(sr.ReadToEnd());
                }
                // Example: cached version 7 and remote version 7 returns without downloading;
                // remote 8 goes on to fetch the metadata. A missing or non-numeric attribute
                // throws and is handled in the catch.
                int version = Int32.Parse(doc.DocumentElement.Attributes["version"].Value);
                if (Data != null && Data.version >= version)
                    return; //There is no new version, so exit.

                String uri = doc.DocumentElement.Attributes["url"].Value;
                byte[] data = NetworkUtility.PerformNetworkAccessWithProxyAuthentication(net =>
                {
                    WebClient webclient = new WebClient();
                    webclient.Proxy.Credentials = net;
                    return webclient.DownloadData(uri);
                }, new Uri(uri)) as byte[];
                using (MemoryStream ms = new MemoryStream(data))
                {
                    XmlSerializer xmlser = new XmlSerializer(typeof(metadata));
                    metadata md = (metadata)xmlser.Deserialize(ms);
                    // Metadata without any documents is rejected, leaving the current data
                    // untouched.
                    if (md.document == null || md.document.IsEmpty())
                        throw new ApplicationException("Invalid gallery document xml!");
                    // The version inside the downloaded metadata is checked again, since it may
                    // differ from the value in the version file.
                    if (Data == null || Data.version < md.version)
                    {
                        SaveAndUpdateData(md);
                    }
                }
            }
            catch (Exception e)
            {
                // With existing data the failure is only logged and the old gallery stays; with
                // none, the exception is stored in Error and ErrorOccured is raised on the
                // dispatcher thread.
                if (Data != null)
                    Logger.Shared.Log(LogSeverity.Error, new object[] { "Failed to fetch gallery new version:", e });
                else
                {
                    Error = e;
                    EventHandler handler = ErrorOccured;
                    if (handler != null)
                        Dispatcher.BeginInvoke(handler, this, EventArgs.Empty);
                }
            }
        }

        private void SaveAndUpdateData(metadata md)
        {
            // Old entries are matched to new ones by URL; entries that are gone or whose filehash
            // differs lose their cached document and images, while unchanged ones keep their
            // downloads.
            if (Data != null) //delete old data
            {
                if (Data.document != null)
                    foreach (var item in Data.document) //remove everything in local
                    {
                        var docinfo = FindDocInfo(item, md);
                        if (docinfo == null || docinfo.filehash != item.filehash) //not found, or document item has changed.
                            DeleteOldDocument(item);
                    }
            }
            // FileMode.Create overwrites the cached metadata so the next start loads this version.
            using (FileStream s = new FileStream(LocalGalleryInfo, FileMode.Create))
            {
                XmlSerializer xmlser = new XmlSerializer(typeof(metadata));
                xmlser.Serialize(s, md);
            }
            Data = md;
            RefreshData();
            IsDataLoaded = true;

            // Handlers run on the loader's owning thread, not the background thread that did the
            // update.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (DataChanged != null)
                    DataChanged.RaiseEvent(this, EventArgs.Empty);
            }));
        }

        void RefreshData()
        {
            if (Data.document == null)
                return;
            foreach (var item in Data.document)
            {
                // Every document's category is overwritten with the localized "Uncategorized"
                // text, so any category present in the XML is discarded.
                item.category = "Uncategorized".Localize();
            }
        }

        private void DeleteOldDocument(documentinfo item)
        {
            String docfile = GetLocalPath(item.url, false);
            DeleteFile(docfile);
            // Each map's thumbnail and preview image are both stored in the images folder, keyed
            // by file name.
            foreach (var map in item.map)
            {
                DeleteFile(GetLocalPath(map.thumbnailurl, true));
                DeleteFile(GetLocalPath(map.previewimage, true));
            }
        }

        /// <summary>
        /// Failures are logged and swallowed so one locked file does not abort the whole update.
        /// </summary>
        private static void DeleteFile(String path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception e)
            {
                Logger.Shared.Log(LogSeverity.Error, new object[] { "Failed to delete file:", e });
            }
        }

        private documentinfo FindDocInfo(documentinfo item, metadata md)
        {
            if (md.document == null)
                return null;
            // Exact string match on URL; with duplicates the first one wins.
            return md.document.FirstOrDefault(p => p.url == item.url);
        }

        public void LoadThumbnail(mapinfo map, LoadImageFinished callback)
        {
            // The callback fires later on the dispatcher thread, not on the calling thread.
            threadPool.QueueWorkItem(o => { LoadImageThread(map.thumbnailurl, map, callback); }, null);
        }

        public void LoadPreviewImage(mapinfo map, LoadImageFinished callback)
        {
            previewImagesPool.QueueWorkItem(o => { LoadImageThread(map.previewimage, map, callback); }, null);
        }

        /// <summary>
        /// Performed in a worker thread to load the image and then notify the main UI thread.
        /// </summary>
        /// <param name="map"></param>
        /// <param name="callback"></param>
        private void LoadImageThread(String s, mapinfo map, LoadImageFinished callback)
        {
            try
            {
                // A cached image is reused without any network access; otherwise it is downloaded
                // straight into the cache path.
                String imagepath = GetLocalPath(s, true);
                if (!File.Exists(imagepath))
                {
                    WebClient webclient = new WebClient();
                    webclient.DownloadFile(new Uri(s), imagepath);
                }
                BitmapImage im = new BitmapImage();
                im.BeginInit();
                im.UriSource = new Uri(imagepath);
                // OnLoad reads the whole file during EndInit so the file is not kept open and can
                // be deleted later; Freeze lets the bitmap cross from the worker to the dispatcher
                // thread.
                im.CacheOption = BitmapCacheOption.OnLoad;
                im.EndInit();
                im.Freeze();
                this.Dispatcher.BeginInvoke(callback, new object[] { map, im });
            }
            catch (Exception e)
            {
                Logger.Shared.Log(LogSeverity.Error, new object[] { "Failed to load gallery image:", e });
                // The callback still runs on failure, with a null image, so callers must handle
                // null.
                this.Dispatcher.BeginInvoke(callback, new object[] { map, null });
            }
        }

        /// <summary>
        /// Indicate if the data has been loaded no not.
        /// </summary>
        public bool IsDataLoaded
        {
            get;
            private set;
        }

        /// <summary>
        /// This is the data satisfied the schema.
        /// </summary>
        public metadata Data
        {
            get;
            private set;
        }

        public event EventHandler DataChanged;
        public event EventHandler ErrorOccured;

        /// <summary>
        /// If there is an error, then it is saved in this instance.
        /// </summary>
        public Exception Error
        {
            // Set by LoadDataImpl only when a fetch fails while no gallery data is present.
            get;
            set;
        }

        public void Reload()
        {
            // Starts another background check on a new thread.
            LoadData();
        }

        public string GetOpenButtonTitle(documentinfo doc)
        {
            // The label depends only on whether the document file already exists in the cache.
            if (File.Exists(GetLocalPath(doc.url, false)))
                return "Open".Localize();
            else
                return "Download".Localize();
        }


        public bool PreviewImageIsIcon(documentinfo doc)
        {
            // Gallery previews are never treated as icons.
            return false;
        }

        public CustomizedItem CustomizedItem
        {
            get;
            set;
        }
    }
}
