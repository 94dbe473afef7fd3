/*
 * Builds a gallery's metadata and map images off the UI thread and hands the results back to the
 * thread that created the loader. Reload runs the subclass's LoadData, either on a static worker
 * queue or inline. It then stores the result in Data and announces it through DataChanged, or
 * records the exception and raises ErrorOccured. Thumbnail and preview requests use the same
 * queue: a path is resolved through GetLocalFullPath, the image is decoded and frozen, and the
 * callback is posted to the dispatcher.
 */
using System;
using System.Windows.Threading;
using System.IO;
using System.Windows.Media.Imaging;
using MineTro.DocumentMetadata;
using MineTro.Utils;
using MineTro.Utils.Logging;
using MineTro.MainApplication;
using MineTro.Utils.Threading;
using MineTro.Utils.IO;
using MineTro.Gui;

namespace MineTro.MainApplication.MapGallery
{
    /// <summary>
    /// Inherits DispatcherObject so that Dispatcher is the one belonging to the creating thread;
    /// every event and image callback is marshalled there.
    /// </summary>
    public abstract class LocalGalleryMapLoader : DispatcherObject, IGalleryMapLoader
    {
        #region Constructor
        public LocalGalleryMapLoader()
        {
            IsDataLoaded = false;
            // Loading starts at construction, so Data stays null and IsDataLoaded false until
            // DataChanged is raised.
            Reload();
        }
        #endregion

        #region World Loader

        bool reloading = false;
        /// <summary>
        /// Static, so every loader instance shares these workers; gallery reloads and image loads
        /// of all loaders wait in one queue.
        /// </summary>
        static MultiWorkerQueue worldLoadingQueue = new MultiWorkerQueue(2, DispatcherPriority.Normal);

        public void Reload()
        {
            if(reloading)
                return;
            // The check is repeated inside the lock so that two threads passing the unlocked check
            // cannot both start a reload.
            lock(this)
            {
                if(reloading)
                    return;
                reloading = true;
            }
            try
            {
                if(IsLoadingDataInBackground())
                {
                    // In the background case the finally block clears the flag as soon as the item
                    // is queued, so the flag only stops overlapping calls to Reload itself, not
                    // overlapping loads.
                    worldLoadingQueue.QueueWorkItem((o) => { InternalReload(); }, null);
                }
                else
                {
                    InternalReload();
                }
            }
            finally
            {
                lock(this)
                {
                    reloading = false;
                }
            }
        }

        public bool IsDataLoaded
        {
            get;
            set;
        }

        void InternalReload()
        {
            try
            {
                Data = LoadData();
            }
            catch(Exception loadingException)
            {
                Logger.Shared.Log(LogSeverity.Error, "Exception loading ", loadingException);
                Error = loadingException;
                if(ErrorOccured != null)
                    Dispatcher.BeginInvoke(ErrorOccured, this, EventArgs.Empty);
                return;
            }
            IsDataLoaded = true;
            // When already on the owner thread, DataChanged is raised synchronously; from a worker
            // it is posted, so handlers always run on the owner thread.
            if(Dispatcher.CheckAccess())
            {
                DataChanged.RaiseEvent(this, EventArgs.Empty);
                return;
            }
            if(DataChanged != null)
                Dispatcher.BeginInvoke(DataChanged, this, EventArgs.Empty);
        }

        protected abstract bool IsLoadingDataInBackground();
        protected abstract metadata LoadData();
        #endregion
        #region World

        public metadata Data
        {
            get;
            set;
        }

        public event EventHandler DataChanged;

        #endregion
        #region Thumbnail

        public virtual void LoadThumbnail(mapinfo map, LoadImageFinished callback)
        {
            worldLoadingQueue.QueueWorkItem((o) => { BackgroundLoad(map.thumbnailurl, map, callback); }, null);
        }

        /// <summary>
        /// Any failure, such as a path GetLocalFullPath rejects, a missing file or an undecodable
        /// image, reaches the callback as a null image instead of an exception.
        /// </summary>
        void BackgroundLoad(string file, mapinfo map, LoadImageFinished callback)
        {
            try
            {
                using(var stream = new FileStream(GetLocalFullPath(file), FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = stream;
                    // OnLoad decodes the whole image during EndInit, so the bitmap stays valid
                    // after the using block closes the stream.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                    // Freezing lets the bitmap built on the worker thread be used by the callback
                    // on the dispatcher thread.
                    bitmapImage.Freeze();
                    Dispatcher.BeginInvoke(callback, map, bitmapImage);
                }
            }
            catch
            {
                Dispatcher.BeginInvoke(callback, map, null);
            }
        }

        /// <summary>
        /// Subclasses map the stored thumbnail or preview string to a file path; an exception
        /// thrown here ends up as a null image.
        /// </summary>
        protected abstract string GetLocalFullPath(string file);
        public virtual void LoadPreviewImage(mapinfo map, LoadImageFinished callback)
        {
            worldLoadingQueue.QueueWorkItem((o) => { BackgroundLoad(map.previewimage, map, callback); }, null);
        }

        public event EventHandler ErrorOccured;

        public Exception Error
        {
            get;
            set;
        }
        #endregion
    }
}
