using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media.Imaging;
using MineTro.Data;
using MineTro.Utils;
using MineTro.Utils.Threading;
using MineTro.Wpf;

namespace MineTro.Gui.Presentation
{
    // This class is responsible for creating slide images for all slides in the presentation.
    // When e.g. Flash infobar requests an image for a slide, it calls this class. This class
    // calls the DocumentCopyManager to get a document copy (that might substantially take a 
    // while - for big documents with many images) and calls the SnapshotRender to draw
    // snapshot and pass the image back to the caller.
    public class PresentationSlideImagesManager : System.Windows.Threading.DispatcherObject, IDisposable
    {
        #region Private members

        private Document document;
        private Dictionary<MineTro.Data.PresentationSlide, SlideImageEntry> presentationSlidesState = new Dictionary<MineTro.Data.PresentationSlide, SlideImageEntry>();
        private static MultiWorkerQueue mwq = new MultiWorkerQueue(1, System.Windows.Threading.DispatcherPriority.ContextIdle); // DispatcherPriority is important, otherwise rendering of snapshot will steel all the UI cycles and freeze the app.
        private static Dictionary<Document, byte[]> internalDocumentsString = new Dictionary<Document, byte[]>();
        private static Dictionary<Document, Document> internalDocuments = new Dictionary<Document, Document>();

        #endregion

        private static Document GetInternalDocument(Document documentToCopy, byte[] documentToCopyString)
        {
            lock (PresentationSlideImagesManager.internalDocumentsString)
            {
                if (PresentationSlideImagesManager.internalDocumentsString.ContainsKey(documentToCopy) && PresentationSlideImagesManager.internalDocumentsString[documentToCopy] == documentToCopyString)
                {
                    return PresentationSlideImagesManager.internalDocuments[documentToCopy];
                }
                else
                {
                    if (PresentationSlideImagesManager.internalDocumentsString.ContainsKey(documentToCopy))
                    {
                        PresentationSlideImagesManager.internalDocumentsString[documentToCopy] = documentToCopyString;
                    }
                    else
                    {
                        PresentationSlideImagesManager.internalDocumentsString.Add(documentToCopy, documentToCopyString);
                    }

                    // load the document
                    Document targetDocument;
                    using (System.IO.MemoryStream outputStream = new System.IO.MemoryStream(documentToCopyString))
                    {
                        targetDocument = Document.LoadDocument(outputStream);
                    }
                    if (PresentationSlideImagesManager.internalDocuments.ContainsKey(documentToCopy))
                    {
                        PresentationSlideImagesManager.internalDocuments[documentToCopy] = targetDocument;
                    }
                    else
                    {
                        PresentationSlideImagesManager.internalDocuments.Add(documentToCopy, targetDocument);
                    }
                    return targetDocument;
                }
            }
        }

        public Document Document
        {
            get { return document; }
            set { document = value; }
        }

        public PresentationSlideImagesManager(Document document)
        {
            this.Document = document; 
            this.Document.PresentationSlides.ItemRemoved += new EventHandler<GenericEventArgs<MineTro.Data.PresentationSlide>>(PresentationSlides_ItemRemoved);
        }


        void PresentationSlides_ItemRemoved(object sender, GenericEventArgs<MineTro.Data.PresentationSlide> e)
        {
            if (!this.presentationSlidesState.ContainsKey(e.Value))
                return;

            lock (this.presentationSlidesState)
            {
                if (!this.presentationSlidesState.ContainsKey(e.Value))
                    return;

                // See if we are currently drawing a snapshot. If so, then make sure it stops doing that, since we
                // are removing the actual document-copy. Since we cannot kill the render thread in a nice manner, 
                // but we can pass Cancelled=true to the snapshotRender, it will ignore all drawing calls right away and exit.
                if (this.presentationSlidesState[e.Value].Snapshot != null)
                {
                    this.presentationSlidesState[e.Value].Snapshot.IsCancelled = true;
                }

                e.Value.SlideSnapshotChanged -= new EventHandler(slide_SlideSnapshotChanged);
                this.presentationSlidesState.Remove(e.Value);
            }
        }

        public void RequireSlideImage(MineTro.Data.PresentationSlide slide, bool forceRefresh, RequireSlideImageCallback callback)
        {
            lock (this.presentationSlidesState)
            {
                if (!this.presentationSlidesState.ContainsKey(slide))
                {
                    this.presentationSlidesState.Add(slide, new SlideImageEntry());
                    slide.SlideSnapshotChanged += new EventHandler(slide_SlideSnapshotChanged);
                }

                lock (this.presentationSlidesState[slide])
                {
                    // If there is image already available, and the refresh is not forced, then call the callback immediatelly and exit..
                    if (!forceRefresh && this.presentationSlidesState[slide].Image != null)
                    {
                        callback(this.presentationSlidesState[slide].Image, this.presentationSlidesState[slide].Version);                        
                        return;
                    }

                    // Otherwise, register the callback - we will notify all registered callbacks one by one when the image becomes available.
                    this.presentationSlidesState[slide].Callbacks += callback;
                    this.presentationSlidesState[slide].BumpVersion(); // increase number of requested callbacks.
                }
            }

            // Start the work..
            // Ask for the document copy.. asynchronously..
            DocumentCopyManager.RequireDocumentCopy(this.Document, slide, delegate(object objectToCopy, byte[] objectCopy)
            {
                // Make sure the current slide is still registered
                if (!this.presentationSlidesState.ContainsKey(slide))
                    return;

                lock (this.presentationSlidesState)
                {
                    // Make sure the current slide is still registered
                    if (!this.presentationSlidesState.ContainsKey(slide))
                        return;

                    // If a document copy is already waiting for the renderer, just replace it with the newest one and exit.
                    // note: this is also important for multi-threaded approach, in which case this callback might get called 
                    // with 2 threads at the same time, resulting in 2 ImageDrawing requests. We don't want that - so we use this condition to exit..
                    if (this.presentationSlidesState[slide].SourceBytes != null)
                    {
                        this.presentationSlidesState[slide].SourceBytes = objectCopy;
                        return; 
                    }

                    this.presentationSlidesState[slide].SourceBytes = objectCopy;

                    // clear the old request if it was waiting for the worker thread to start
                    if (this.presentationSlidesState[slide].WorkItem != null)
                    {
                        // Make sure all pending work is stopped if needed, otherwise don't count on the [potentially] already executing snapshotting to stop.
                        mwq.Cancel(this.presentationSlidesState[slide].WorkItem);
                        this.presentationSlidesState[slide].WorkItem = null;
                    }

                    // close the snapshot drawer if it is working already - in other words cancel it.
                    if (this.presentationSlidesState[slide].Snapshot != null)
                    {
                        // Since I couldn't find a way to interrupt the worker thread, I will rather set the 
                        // SnapshotRender.Cancelled to true, in which case everything will work just fine..
                        this.presentationSlidesState[slide].Snapshot.IsCancelled = true;
                        this.presentationSlidesState[slide].Snapshot = null;
                    }

                    // do the snapshotting as a work-item and queue it..
                    this.presentationSlidesState[slide].WorkItem = mwq.QueueWorkItem(new WaitCallback(this.DrawSlideSnapshot), slide);
                }
            });
        }

        private void DrawSlideSnapshot(object objectToDrawSnapshotFor)
        {
            MineTro.Data.PresentationSlide slide = (MineTro.Data.PresentationSlide)objectToDrawSnapshotFor;
            SlideImageEntry entry;
            byte[] snapshotBytes;

            lock (this.presentationSlidesState)
            {
                // Make sure that the slide was not removed in the meantime..
                if (!this.presentationSlidesState.ContainsKey(slide))
                    return;

                entry = this.presentationSlidesState[slide];
                snapshotBytes = entry.SourceBytes;
                entry.SourceBytes = null;

                if (entry.Snapshot != null)
                {
                    entry.Snapshot.IsCancelled = true;
                    entry.Snapshot = null;
                }

                // Obtain dpi settings
                double dpiX = DpiHelper.SystemDpiX;
                double dpiY = DpiHelper.SystemDpiY;

                // make sure that each drawing request has it's own private instance of the SnapshotRender
                entry.Snapshot = new SnapshotRender(PresentationSlideImagesManager.GetInternalDocument(this.Document, snapshotBytes), slide, SnapshotRender.RecommendedSnapshotSize, dpiX, dpiY, entry.Version);
            }

            // attach evet to be notified about imageDrawing
            entry.Snapshot.DrawingFinished += new EventHandler<GenericEventArgs<BitmapSource>>(snapshotRender_DrawingFinished);

            // the drawing can fail in case the window has been closed and all output resources been released..
            try
            {
                entry.Snapshot.DrawSnapshot();
                entry.RetryCount = 0; // reset the retry count, since the current try succeeded.
            }
            catch (Exception)
            {
                // try once more, perhaps application is busy and doesn't have free space for bitmap..
                this.Dispatcher.BeginInvoke(new Action(delegate()
                {
                    lock (entry)
                    {
                        // Increment tries count to prevent infinite loop
                        entry.RetryCount += 1;
                        if (entry.RetryCount > 3)
                        {
                            // Clear all data
                            entry.SourceBytes = null;
                            entry.WorkItem = null;
                            entry.Snapshot = null;

                            entry.RetryCount = 0;
                        }
                        else
                        {
                            if (entry.SourceBytes == null)
                            {
                                entry.SourceBytes = snapshotBytes;
                            }

                            // Queue it up for a retry..
                            entry.WorkItem = mwq.QueueWorkItem(new WaitCallback(this.DrawSlideSnapshot), slide);
                        }
                    }
                }));
            }
        }

        void slide_SlideSnapshotChanged(object sender, EventArgs e)
        {
            MineTro.Data.PresentationSlide slide = sender as MineTro.Data.PresentationSlide;
            if (!this.presentationSlidesState.ContainsKey(slide))
                return;

            lock (this.presentationSlidesState[slide])
            {
                this.presentationSlidesState[slide].Image = null;
            }
        }

        void snapshotRender_DrawingFinished(object sender, GenericEventArgs<BitmapSource> e)
        {
            SnapshotRender render = ((SnapshotRender)sender);
            
            // If the snapshot render was cancelled, we don't want it to do anything - snapshot needs to be re-rendered..
            if (render.IsCancelled)
                return;
            
            MineTro.Data.PresentationSlide slide = render.PresentationSlide;
            RequireSlideImageCallback cback;
            long callbackVersion;
            lock (this.presentationSlidesState)
            {
                SlideImageEntry state = this.presentationSlidesState[slide];
                if (state.Version != render.Version)
                    return;

                // store the image to presentation slide - we only need to draw it once..
                state.Image = e.Value;
                state.WorkItem = null; // the work is done..
                state.Snapshot = null;
                // store the callbacks and callbacks version..
                cback = state.Callbacks;
                state.Callbacks = null;
                callbackVersion = state.Version;
            }

            if (cback != null)
                cback(e.Value, callbackVersion);
        }


        #region IDisposable Members

        // clean-up any pending requests
        public void Dispose()
        {
            lock (this.presentationSlidesState)
            {
                foreach (SlideImageEntry state in this.presentationSlidesState.Values)
                {
                    lock (state)
                    {
                        if (state.Snapshot != null)
                            state.Snapshot.IsCancelled = true;

                        if (state.WorkItem != null)
                            mwq.Cancel(state.WorkItem);

                        state.SourceBytes = null;
                        state.Image = null;
                    }
                }
                foreach (MineTro.Data.PresentationSlide slide in this.presentationSlidesState.Keys)
                    slide.SlideSnapshotChanged -= new EventHandler(slide_SlideSnapshotChanged);
                this.presentationSlidesState.Clear();
            }
            if (this.Document != null)
            {
                this.Document.PresentationSlides.ItemRemoved -= new EventHandler<GenericEventArgs<MineTro.Data.PresentationSlide>>(PresentationSlides_ItemRemoved);
                lock (PresentationSlideImagesManager.internalDocumentsString)
                {
                    PresentationSlideImagesManager.internalDocumentsString.Remove(this.Document);
                    PresentationSlideImagesManager.internalDocuments.Remove(this.Document);
                }
            }
            this.Document = null;
        }

        #endregion

        public delegate void RequireSlideImageCallback(BitmapSource slideImage, long version);
    }
}
