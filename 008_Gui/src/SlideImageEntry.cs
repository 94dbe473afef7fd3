/*
 * Per-slide state that PresentationSlideImagesManager keeps while a slide image is requested,
 * rendered and cached: the pending document copy, the running renderer and its queued work item,
 * the waiting callbacks, the retry count and the finished image.
 */
using System.Windows.Media.Imaging;
using MineTro.Data;
using MineTro.Gui.Presentation;
using MineTro.Utils.Threading;

internal class SlideImageEntry
{
    private MineTro.Data.PresentationSlide slide;
    private byte[] sourceBytes;
    private SnapshotRender snapshot;
    private PresentationSlideImagesManager.RequireSlideImageCallback callbacks;
    private MultiWorkerQueue.WorkItemInfo workItem;
    private int retryCount;
    private BitmapSource image;
    private long version;

    public MineTro.Data.PresentationSlide Slide
    {
        get { return slide; }
        set { slide = value; }
    }

    /// <summary>
    /// Newest document copy waiting for a render; DrawSlideSnapshot takes it and sets it back to
    /// null.
    /// </summary>
    public byte[] SourceBytes
    {
        get { return sourceBytes; }
        set { sourceBytes = value; }
    }

    public SnapshotRender Snapshot
    {
        get { return snapshot; }
        set { snapshot = value; }
    }

    public PresentationSlideImagesManager.RequireSlideImageCallback Callbacks
    {
        get { return callbacks; }
        set { callbacks = value; }
    }

    public MultiWorkerQueue.WorkItemInfo WorkItem
    {
        get { return workItem; }
        set { workItem = value; }
    }

    public int RetryCount
    {
        get { return retryCount; }
        set { retryCount = value; }
    }

    public BitmapSource Image
    {
        get { return image; }
        set { image = value; }
    }

    public long Version
    {
        get { return version; }
        private set { version = value; }
    }

    /// <summary>
    /// Called for each request that registers a callback; a SnapshotRender created with an older
    /// version has its finished image ignored.
    /// </summary>
    internal void BumpVersion()
    {
        Version += 1L;
    }
}
