/*
 * Shows a borderless 64-by-64 topmost window that follows the mouse and paints a magnified patch
 * of a desktop snapshot into an overlay image. Show captures the virtual screen, starts the
 * mouse/keyboard hook and makes the window visible from a helper thread. Each hook mouse event
 * moves and repaints the window; a left button raises ColorSelected and closes, and Escape raises
 * OperationCanceled and closes. OnPaint raises HotSpotColorChanged whenever the pixel at offSet
 * changes. A timer starts a background capture every five seconds, which is merged into the
 * snapshot around the window's own area, and OnClosing undoes the hook and the hidden cursor.
 */
namespace MineTro.Utils.Win32
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Threading;
    using System.Windows.Forms;
    using MineTro.Utils;
    using MineTro.Utils.Properties;
    using MineTro.Utils.Windows.Forms;
    using Screen = MineTro.Utils.Windows.Forms.Screen;

    public class MagnifyGlassColorGrabber : Form
    {
        private const int HWND_TOPMOST = -1;
        private const int SWP_NOACTIVATE = 0x0010;
        private const int SWP_NOZORDER = 0x0004;
        private const int GWL_HWNDPARENT = -8;

        /// <summary>
        /// Bit flags for Win32 window styles; combined members are ORs of single bits, and WS_POPUP
        /// needs unchecked because 0x80000000 does not fit in a signed int.
        /// </summary>
        public enum WindowStyle : int
        {
            WS_OVERLAPPED = 0,
            WS_POPUP = unchecked((int)0x80000000L),
            WS_CHILD = 0x40000000,
            WS_MINIMIZE = 0x20000000,
            WS_VISIBLE = 0x10000000,
            WS_DISABLED = 0x8000000,
            WS_CLIPSIBLINGS = 0x4000000,
            WS_CLIPCHILDREN = 0x2000000,
            WS_MAXIMIZE = 0x1000000,
            WS_CAPTION = 0xC00000,
            WS_BORDER = 0x800000,
            WS_DLGFRAME = 0x400000,
            WS_VSCROLL = 0x200000,
            WS_HSCROLL = 0x100000,
            WS_SYSMENU = 0x80000,
            WS_THICKFRAME = 0x40000,
            WS_GROUP = 0x20000,
            WS_TABSTOP = 0x10000,
            WS_MINIMIZEBOX = 0x20000,
            WS_MAXIMIZEBOX = 0x10000,
            WS_TILED = WS_OVERLAPPED,
            WS_ICONIC = WS_MINIMIZE,
            WS_SIZEBOX = WS_THICKFRAME,
            WS_TILEDWINDOW = WS_OVERLAPPEDWINDOW,
            WS_OVERLAPPEDWINDOW = (WS_OVERLAPPED | WS_CAPTION | WS_SYSMENU | WS_THICKFRAME | WS_MINIMIZEBOX | WS_MAXIMIZEBOX),
            WS_POPUPWINDOW = (WS_POPUP | WS_BORDER | WS_SYSMENU),
            WS_CHILDWINDOW = (WS_CHILD)
        }

        public enum WindowStyleEx : int
        {
            WS_EX_DLGMODALFRAME = 0x00000001,
            WS_EX_NOPARENTNOTIFY = 0x00000004,
            WS_EX_TOPMOST = 0x00000008,
            WS_EX_ACCEPTFILES = 0x00000010,
            WS_EX_TRANSPARENT = 0x00000020,
            WS_EX_MDICHILD = 0x00000040,
            WS_EX_TOOLWINDOW = 0x00000080,
            WS_EX_WINDOWEDGE = 0x00000100,
            WS_EX_CLIENTEDGE = 0x00000200,
            WS_EX_CONTEXTHELP = 0x00000400,
            WS_EX_RIGHT = 0x00001000,
            WS_EX_LEFT = 0x00000000,
            WS_EX_RTLREADING = 0x00002000,
            WS_EX_LTRREADING = 0x00000000,
            WS_EX_LEFTSCROLLBAR = 0x00004000,
            WS_EX_RIGHTSCROLLBAR = 0x00000000,
            WS_EX_CONTROLPARENT = 0x00010000,
            WS_EX_STATICEDGE = 0x00020000,
            WS_EX_APPWINDOW = 0x00040000,
            WS_EX_OVERLAPPEDWINDOW = (WS_EX_WINDOWEDGE | WS_EX_CLIENTEDGE),
            WS_EX_PALETTEWINDOW = (WS_EX_WINDOWEDGE | WS_EX_TOOLWINDOW | WS_EX_TOPMOST),
            WS_EX_LAYERED = 0x00080000,
            WS_EX_NOINHERITLAYOUT = 0x00100000,
            WS_EX_LAYOUTRTL = 0x00400000,
            WS_EX_COMPOSITED = 0x02000000,
            WS_EX_NOACTIVATE = 0x08000000
        }

        /// <summary>
        /// Hot spot inside the window: the window is placed this far up and left of the mouse, so
        /// pixel (22,22) of the painted image sits under the pointer.
        /// </summary>
        private readonly Point offSet = new Point(22, 22);
        private MouseKeyboardHook kmh;
        /// <summary>
        /// Last colour reported by HotSpotColorChanged; starting as Empty means the first painted
        /// hot-spot pixel is always reported.
        /// </summary>
        private Color color = Color.Empty;
        /// <summary>
        /// Desktop snapshot the magnifier samples, in the same pixel coordinates as the form's
        /// screen position.
        /// </summary>
        private Bitmap bitmapScreen;
        /// <summary>
        /// Written by the background worker's thread and read by UpdateBitmap only after the worker
        /// has completed.
        /// </summary>
        private Bitmap bitmapScreenAfterCapture;
        private IContainer components;
        private System.Windows.Forms.Timer timerUpdate;
        private BackgroundWorker bwSnaphot;
        #region Event "HotSpotColorChanged"

        private EventHandler<ColorEventArgs> _HotSpotColorChanged;
        /// <summary>
        /// Lock-free subscription: the handler list is rebuilt from a snapshot and swapped in with
        /// CompareExchange, and the loop retries whenever another thread changed the field in
        /// between, so no concurrent add or remove is lost.
        /// </summary>
        public event EventHandler<ColorEventArgs> HotSpotColorChanged
        {
            add
            {
                EventHandler<ColorEventArgs> handler = _HotSpotColorChanged;
                EventHandler<ColorEventArgs> orginalHandler;

                do
                {
                    orginalHandler = handler;
                    EventHandler<ColorEventArgs> newHandler = (EventHandler<ColorEventArgs>)Delegate.Combine(orginalHandler, value);
                    handler = Interlocked.CompareExchange(ref _HotSpotColorChanged, newHandler, orginalHandler);

                } while (handler != orginalHandler);
            }
            remove
            {
                EventHandler<ColorEventArgs> handler = _HotSpotColorChanged;
                EventHandler<ColorEventArgs> orginalHandler;

                do
                {
                    orginalHandler = handler;
                    EventHandler<ColorEventArgs> newHandler = (EventHandler<ColorEventArgs>)Delegate.Remove(orginalHandler, value);
                    handler = Interlocked.CompareExchange(ref _HotSpotColorChanged, newHandler, orginalHandler);

                } while (handler != orginalHandler);
            }
        }

        private void OnHotSpotColorChanged(Color colorArg)
        {
            if (_HotSpotColorChanged != null)
                _HotSpotColorChanged(this, new ColorEventArgs(colorArg));
        }

        #endregion
        #region Event "ColorSelected"

        private EventHandler<ColorEventArgs> _ColorSelected;

        public event EventHandler<ColorEventArgs> ColorSelected
        {
            add
            {
                EventHandler<ColorEventArgs> handler = _ColorSelected;
                EventHandler<ColorEventArgs> orginalHandler;

                do
                {
                    orginalHandler = handler;
                    EventHandler<ColorEventArgs> newHandler = (EventHandler<ColorEventArgs>)Delegate.Combine(orginalHandler, value);
                    handler = Interlocked.CompareExchange(ref _ColorSelected, newHandler, orginalHandler);

                } while (handler != orginalHandler);
            }
            remove
            {
                EventHandler<ColorEventArgs> handler = _ColorSelected;
                EventHandler<ColorEventArgs> orginalHandler;

                do
                {
                    orginalHandler = handler;
                    EventHandler<ColorEventArgs> newHandler = (EventHandler<ColorEventArgs>)Delegate.Remove(orginalHandler, value);
                    handler = Interlocked.CompareExchange(ref _ColorSelected, newHandler, orginalHandler);

                } while (handler != orginalHandler);
            }
        }

        private void OnColorSelected(Color colorArg)
        {
            if (_ColorSelected != null)
                _ColorSelected(this, new ColorEventArgs(colorArg));
        }

        #endregion
        #region Event "OperationCanceled"

        private EventHandler _OperationCanceled;

        public event EventHandler OperationCanceled
        {
            add
            {
                EventHandler handler = _OperationCanceled;
                EventHandler orginalHandler;

                do
                {
                    orginalHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(orginalHandler, value);
                    handler = Interlocked.CompareExchange(ref _OperationCanceled, newHandler, orginalHandler);

                } while (handler != orginalHandler);
            }
            remove
            {
                EventHandler handler = _OperationCanceled;
                EventHandler orginalHandler;

                do
                {
                    orginalHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(orginalHandler, value);
                    handler = Interlocked.CompareExchange(ref _OperationCanceled, newHandler, orginalHandler);

                } while (handler != orginalHandler);
            }
        }

        private void OnOperationCanceled()
        {
            if (_OperationCanceled != null)
                _OperationCanceled(this, EventArgs.Empty);
        }

        #endregion

        public MagnifyGlassColorGrabber()
        {
            this.InitializeComponent();
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            // Assigning through the hidden Location property also calls SetWindowPos with
            // this.Handle, which makes the window handle exist before the form is shown.
            this.Location = new Point(Control.MousePosition.X - this.offSet.X, Control.MousePosition.Y - this.offSet.Y);
            this.DoubleBuffered = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            // The hook is only created here; it delivers nothing until Show calls Start.
            this.kmh = new MouseKeyboardHook(false, false);
            this.kmh.SupressMouseClicks = true;
            this.kmh.OnMouseActivity += this.kmh_OnMouseActivity;
            this.kmh.KeyUp += this.kmh_KeyUp;
            // DoWork runs on a pool thread, while RunWorkerCompleted is raised back on the UI
            // thread because the worker is started from the timer's Tick.
            this.bwSnaphot.DoWork += this.backgroundWorker_DoWork;
            this.bwSnaphot.RunWorkerCompleted += this.backgroundWorker_RunWorkerCompleted;
        }
        
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }
        
        /// <summary>
        /// Paints only once a snapshot exists. The magnified patch is drawn into a 64-by-64 buffer,
        /// then every pure green or pure red pixel of the overlay image is replaced by the buffer
        /// pixel at the same coordinates. The loop indexes both bitmaps with the overlay's
        /// coordinates, so the overlay image must be no larger than 64 by 64.
        /// </summary>
        protected override unsafe void OnPaint(PaintEventArgs e)
        {
            // Size is forced on every paint so DrawMagnify and the hot-spot position always work
            // on a 64-by-64 area.
            this.Width = 64;
            this.Height = 64;

            if (this.bitmapScreen != null)
            {
                // A fresh copy of the resource image is edited each paint, so the shared resource
                // keeps its key colours.
                using (Bitmap bitmap = new Bitmap(Resources.Image))
                {
                    using (Bitmap backgroundBitmap = new Bitmap(this.Width, this.Height))
                    {
                        using (Graphics backgroundGraphics = Graphics.FromImage(backgroundBitmap))
                        {
                            this.DrawMagnify(backgroundGraphics);
                        }

                        int bitmapHeight = bitmap.Height, bitmapWidth = bitmap.Width;
                        // Both bitmaps are locked as 32bpp ARGB, so each pixel is four bytes in
                        // blue, green, red, alpha order and rows are Stride bytes apart.
                        BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmapWidth, bitmapHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb), backgroundBitmapData = backgroundBitmap.LockBits(new Rectangle(0, 0, backgroundBitmap.Width, backgroundBitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                        try
                        {
                            byte* ptr = (byte*)(void*)bitmapData.Scan0;
                            byte* backgroundPtr = (byte*)(void*)backgroundBitmapData.Scan0;

                            for (int i = 0; i < bitmapWidth; i++)
                            {
                                for (int j = 0; j < bitmapHeight; j++)
                                {
                                    // Pixel (i, j) starts j rows of Stride bytes down and i
                                    // four-byte pixels across.
                                    byte* data = ptr + j * bitmapData.Stride + i * 4;
                                    byte blue = data[0], green = data[1], red = data[2];

                                    // Only pixels whose RGB is exactly (0,255,0) or (255,0,0) take
                                    // the magnified background; the alpha of these key pixels is
                                    // ignored in the test and overwritten from the buffer.
                                    if (((red == 0) && (green == 255) && (blue == 0)) || ((red == 255) && (green == 0) && (blue == 0)))
                                    {
                                        byte* data2 = backgroundPtr + j * backgroundBitmapData.Stride + i * 4;
                                        data[0] = data2[0];
                                        data[1] = data2[1];
                                        data[2] = data2[2];
                                        data[3] = data2[3];
                                    }

                                    // The hot spot is read after any replacement, so a
                                    // key-coloured pixel there reports the magnified desktop
                                    // colour rather than the key colour. The event fires only on
                                    // change: a mouse move over a flat area repaints but raises
                                    // nothing.
                                    if ((i == this.offSet.X) && (j == this.offSet.Y))
                                    {
                                        Color colorHotSpot = Color.FromArgb(data[3], data[2], data[1], data[0]);
                                        if (this.color != colorHotSpot)
                                        {
                                            this.OnHotSpotColorChanged(colorHotSpot);
                                            this.color = colorHotSpot;
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            bitmap.UnlockBits(bitmapData);
                            backgroundBitmap.UnlockBits(backgroundBitmapData);
                        }
                    }

                    e.Graphics.DrawImageUnscaled(bitmap, 0, 0);
                }
            }
        }

        /// <summary>
        /// Copies a 16-by-16 area of the snapshot (64 divided by ratio 4) into a small bitmap and
        /// draws it onto the 64-by-64 buffer. With the window at X = 478, the source starts at 478
        /// + 32 - 11 = 499, near the mouse at 500 that placed the window there.
        /// </summary>
        private void DrawMagnify(Graphics graphics)
        {
            using (Region region = new Region())
            {
                graphics.CompositingQuality = CompositingQuality.HighSpeed;
                graphics.SmoothingMode = SmoothingMode.None;
                int ratio = 4;

                using (Bitmap magnifyBitmap = new Bitmap(this.Width / ratio, this.Height / ratio))
                {
                    using (Graphics magnifyGraphics = Graphics.FromImage(magnifyBitmap))
                    {
                        magnifyGraphics.CompositingQuality = CompositingQuality.HighQuality;
                        magnifyGraphics.SmoothingMode = SmoothingMode.None;

                        Rectangle rect = new Rectangle(0, 0, magnifyBitmap.Width, magnifyBitmap.Height);
                        RectangleF rectangleF = new RectangleF(this.Bounds.X + this.Width / 2 - this.offSet.X / 2, this.Bounds.Y + this.Height / 2 - this.offSet.Y / 2, magnifyBitmap.Width, magnifyBitmap.Height);
                        // The source rectangle is in snapshot pixels, so screen coordinates are
                        // used directly as bitmap coordinates.
                        magnifyGraphics.DrawImage(this.bitmapScreen, rect, rectangleF, GraphicsUnit.Pixel);
                    }

                    // The small bitmap is stretched over the whole 64-by-64 target.
                    graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                    graphics.DrawImage(magnifyBitmap, new Rectangle(0, 0, this.Width, this.Height));
                }
            }
        }

        private void kmh_OnMouseActivity(object sender, MouseEventArgs e)
        {
            // The window is moved before any click handling, so the colour reported on a click
            // comes from a repaint at the click position. Mouse at (500,300) gives a window at
            // (478,278).
            Point newLocation = new Point(e.Location.X - this.offSet.X, e.Location.Y - this.offSet.Y);
            this.Location = newLocation;
            // Refresh paints synchronously, so this.color is current before the button check
            // below.
            this.Refresh();
            if (e.Button == MouseButtons.Left)
            {
                // Reports the colour from the last paint, then closes; OnClosing stops the hook.
                this.OnColorSelected(this.color);
                this.Close();
            }
        }

        private void kmh_KeyUp(object sender, KeyEventArgs e)
        {
            Keys key = e.KeyData;
            // Only an exact Escape with no modifiers matches, since KeyData includes modifier
            // flags.
            if (key == Keys.Escape)
            {
                this.OnOperationCanceled();
                this.Close();
            }
        }

        /// <summary>
        /// owner must have a handle: its handle is made this window's owner through GWL_HWNDPARENT.
        /// </summary>
        public void Show(Control owner)
        {
            this.kmh.Start(true, true);
            // Cursor.Hide is counted and is balanced by the single Cursor.Show in OnClosing.
            Cursor.Hide();
            // The snapshot is taken before the window is shown, so it contains nothing of this
            // window.
            this.bitmapScreen = Screen.CaptureScreen(CaptureType.VirtualScreen);
            // The window is shown at zero opacity; TurnVisible raises the opacity later through
            // the message queue.
            this.Opacity = 0;
            User32.SetWindowLong(this.Handle, GWL_HWNDPARENT, (int)owner.Handle);
            User32.ShowWindow(this.Handle, User32.SW_SHOWNOACTIVATE);
            // The helper thread only sleeps and posts back with BeginInvoke, because Opacity must
            // be set on the UI thread that owns the form.
            Thread worker = new Thread(this.TurnVisible);
            worker.Name = "TurnVisible";
            worker.Start();
        }
        
        /// <summary>
        /// Hides Control.Location, so only calls made through a MagnifyGlassColorGrabber reference
        /// reach this setter; calls through a Form or Control reference skip the SetWindowPos.
        /// </summary>
        public new Point Location
        {
            get
            {
                return base.Location;
            }
            set
            {
                base.Location = value;
                // Re-applies HWND_TOPMOST on every move without activating the window, so it stays
                // above other windows while focus stays where it was.
                User32.SetWindowPos(this.Handle, HWND_TOPMOST, this.Location.X, this.Location.Y, this.Width, this.Height, SWP_NOACTIVATE);
            }
        }

        /// <summary>
        /// Undoes Show: stops the global hook and restores the cursor hidden there.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            this.kmh.Stop();
            Cursor.Show();

            base.OnClosing(e);
        }

        /// <summary>
        /// Merges the latest background capture into the snapshot everywhere except the window's
        /// own rectangle. The new capture contains the overlay itself at that spot, so that area
        /// keeps its older content.
        /// </summary>
        private void UpdateBitmap()
        {
            Rectangle clippingRectangle = this.DesktopBounds;
            lock (this.bitmapScreen)
            {
                if (this.bitmapScreen != null)
                {
                    using (Region clippingRegion = new Region(new Rectangle(0, 0, this.bitmapScreen.Width, this.bitmapScreen.Height)))
                    {
                        // The clip is the whole snapshot minus the window's desktop bounds, both
                        // in the same pixel coordinates.
                        clippingRegion.Exclude(clippingRectangle);

                        using (Graphics g = Graphics.FromImage(this.bitmapScreen))
                        {
                            g.Clip = clippingRegion;
                            g.DrawImageUnscaled(this.bitmapScreenAfterCapture, 0, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread and only stores the capture; the snapshot is touched later in
        /// UpdateBitmap.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Bitmap previousCapture = this.bitmapScreenAfterCapture;
            this.bitmapScreenAfterCapture = Screen.CaptureScreen(CaptureType.VirtualScreen);
            if (previousCapture != null)
                previousCapture.Dispose();
        }

        /// <summary>
        /// Runs on the UI thread after the capture above has finished.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.UpdateBitmap();
        }

        /// <summary>
        /// RunWorkerAsync needs the previous run to have finished; BackgroundWorker throws if it is
        /// still busy.
        /// </summary>
        private void timerUpdate_Tick(object sender, EventArgs e)
        {
            this.bwSnaphot.RunWorkerAsync();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The timer is enabled here, so five-second captures start at construction rather than at
        /// Show. TransparencyKey makes pixels in the system Control colour see-through, and
        /// MaximumSize holds the window at the 64-by-64 size that OnPaint also sets.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timerUpdate = new System.Windows.Forms.Timer(this.components);
            this.bwSnaphot = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // timerUpdate
            // 
            this.timerUpdate.Enabled = true;
            this.timerUpdate.Interval = 5000;
            this.timerUpdate.Tick += new System.EventHandler(this.timerUpdate_Tick);
            // 
            // MagnifyGlassColorGrabber
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(64, 64);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximumSize = new System.Drawing.Size(64, 64);
            this.Name = "MagnifyGlassColorGrabber";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Magnifier";
            this.TransparencyKey = System.Drawing.SystemColors.Control;
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Runs on the helper thread started in Show; BeginInvoke queues the opacity change onto
        /// the form's thread and returns without waiting.
        /// </summary>
        private void TurnVisible()
        {
            Thread.Sleep(1);
            this.BeginInvoke(new MethodInvoker(this.ThreadedTurnVisible));
        }

        /// <summary>
        /// Runs on the UI thread through the BeginInvoke posted by TurnVisible.
        /// </summary>
        private void ThreadedTurnVisible()
        {
            this.Opacity = 100;
        }
    }
}
