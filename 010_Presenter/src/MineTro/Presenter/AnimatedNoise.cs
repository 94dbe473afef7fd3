/*
 * Shows an animated grayscale noise image in a 128×128 Gray8 WriteableBitmap, with the pixel work
 * done off the UI thread. A background thread waits on an auto-reset event, computes a whole frame
 * from 3D Perlin noise, publishes the new array under a lock and raises a pending flag. On each
 * WPF render pass, OnRendering copies the published array and writes it into the bitmap on the UI
 * thread. While the control is visible, a one-second DispatcherTimer signals the event, so a frame
 * is requested about once per second. Terminate sets a flag and signals the event so that the
 * generator loop exits.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading;
using MineTro.Utils;
using MineTro.Wpf.Effects;

namespace MineTro.Presenter
{   
    /// <summary>
    /// Interaction logic for AnimatedNoise.xaml
    /// </summary>
    public partial class AnimatedNoise : UserControl, ILayerAnimation
    {
        #region fields

        /// <summary>
        /// Edge length in pixels of the square bitmap, also used to size the stride and the frame
        /// buffer.
        /// </summary>
        private const int Size = 128;

        private WriteableBitmap bitmap;
        private PerlinNoise3D perlinNoise;
        /// <summary>
        /// Third noise coordinate, passed with x and y to Compute; it is advanced once per computed
        /// frame, so each frame samples a new slice.
        /// </summary>
        private uint myTime;
        private readonly double myPixelWidth;
        private readonly double myPixelHeight;
        private readonly int myBitsPerPixel;
        private DispatcherTimer animationTimer;
        /// <summary>
        /// Set by the generator after it publishes a frame and cleared by OnRendering after
        /// drawing; volatile so each thread sees the other's write.
        /// </summary>
        private volatile bool isBitmapPending;
        /// <summary>
        /// Latest finished frame; it stays null until the first computation completes, and
        /// OnRendering reads it only after the pending flag is set.
        /// </summary>
        private byte[] pixels;
        private Color colorDark = Colors.Black;
        private Color colorLight = Colors.White;
        /// <summary>
        /// Auto-reset, so each wait consumes one signal, and several Sets made while a frame is
        /// being computed collapse into one further computation.
        /// </summary>
        private AutoResetEvent workEvent = new AutoResetEvent(false);
        private volatile bool isTerminated;

        #endregion // fields

        #region constructors

        public AnimatedNoise()
        {
            InitializeComponent();

            // setups
            this.bitmap = new WriteableBitmap(Size, Size, 96, 96, PixelFormats.Gray8, null);

            myPixelWidth = this.bitmap.PixelWidth;
            myPixelHeight = this.bitmap.PixelHeight;
            myBitsPerPixel = this.bitmap.Format.BitsPerPixel;

            this.imageNoise.Source = this.bitmap;

            this.perlinNoise = new PerlinNoise3D
            {
                Frequency = 0.015f,
                Amplitude = 0.40f,
                Persistence =  0.12f,
                Octaves = 1
            };

            // IsBackground keeps this thread from holding the process open if Terminate is never
            // called.
            var pixelGenerator = new Thread(PixelGeneratorProc) { IsBackground = true, Name = "Pixel generator" };
            pixelGenerator.Start();

            // Requests the first frame right away, without waiting for the timer's first tick.
            UpdateBitmap();

            this.animationTimer = new DispatcherTimer();
            this.animationTimer.Interval = TimeSpan.FromSeconds(1);
            this.animationTimer.Tick += (s, e) => UpdateBitmap();

            // The render handler and the timer run only while the control is visible, so a hidden
            // control requests no new frames.
            this.IsVisibleChanged += (s, e) =>
                {
                    if (this.IsVisible)
                    {
                        CompositionTarget.Rendering += OnRendering;
                        this.animationTimer.Start();
                    }
                    else
                    {
                        CompositionTarget.Rendering -= OnRendering;
                        this.animationTimer.Stop();
                    }
                };
        }

        #endregion // constructors

        #region Control Events

        private void OnRendering(object sender, EventArgs e)
        {
            if (this.isBitmapPending)
            {
                byte[] backBufferCopy;
                // The lock pairs with the swap in PixelGeneratorProc, so the clone reads one
                // complete published frame.
                lock (this)
                    backBufferCopy = (byte[])this.pixels.Clone();
                DrawPixels(backBufferCopy);
                this.isBitmapPending = false;
            }
        }

        private void PixelGeneratorProc()
        {
            while (workEvent.WaitOne() && !this.isTerminated)
            {
                var buffer = ComputePixels();
                lock (this) 
                    this.pixels = buffer;

                // Makes the new pixels reference visible before the pending flag that tells the UI
                // thread to read it.
                Thread.MemoryBarrier();
                this.isBitmapPending = true;
            }
        }

        private byte[] ComputePixels()
        {
            int index = 0;
            // For Gray8 this is 128 * ((8 + 7) / 8) = 128 bytes, giving a 128 * 128 = 16384-byte
            // frame.
            int sizeOfStride = Size * ((myBitsPerPixel + 7) / 8);
            var data = new byte[Size * sizeOfStride];

            for (int y = 0; y < myPixelHeight; y++)
            {
                for (int x = 0; x < myPixelWidth; x++)
                {
                    // Coordinates are mirrored: x = 0 samples at 128 and x = 127 samples at 1.
                    float perlin = perlinNoise.Compute(128 - x, 128 - y, myTime);
                    float inverse = 1.0f - perlin;

                    byte Alpha = (byte)(perlin * colorLight.A + inverse * colorDark.A);
                    // Linear blend between the dark and light colors; with black and white and
                    // perlin = 0.25 this gives 0.25 * 255 = 63.75, which is truncated to 63.
                    byte Red = (byte)(perlin * colorLight.R + inverse * colorDark.R);
                    byte Green = (byte)(perlin * colorLight.G + inverse * colorDark.G);
                    byte Blue = (byte)(perlin * colorLight.B + inverse * colorDark.B);
                    Alpha = (byte)(Alpha << 24);
                    Red = (byte)(Red << 16);
                    Green = (byte)(Green << 8);

                    if ((data[index] + (byte)(Alpha | Red | Green | Blue)) > 0xff)
                    {
                        data[index++] = 0xff;
                    }
                    else
                    {
                        data[index++] += (byte)(Alpha | Red | Green | Blue);
                    }
                }
            }
            // Advancing time here means the next frame differs from this one.
            myTime++;
            return data;
        }

        private void UpdateBitmap()
        {
            // Only signals the generator thread, so calling it from the UI thread never blocks on
            // the noise computation.
            this.workEvent.Set();
        }

        private void DrawPixels(byte[] pixels)
        {
            int sizeOfStride = Size * ((this.bitmap.Format.BitsPerPixel + 7) / 8);
            // Width and Height are device-independent units; at the 96 DPI used to create the
            // bitmap they equal its 128-pixel size.
            var rect = new Int32Rect(0, 0, (int)this.bitmap.Width, (int)this.bitmap.Height);
            this.bitmap.WritePixels(rect, pixels, sizeOfStride, 0);
        }

        #endregion // Control Events

        #region public methods

        /// <summary>
        /// Stops the animation
        /// </summary>
        public void Stop()
        {
            // Stopped is raised before the timer stops; the render handler and the generator
            // thread stay attached.
            ExtensionMethods.RaiseEvent(this.Stopped, this, EventArgs.Empty);

            this.animationTimer.Stop();
        }

        /// <summary>
        /// Stops the animation
        /// </summary>
        public void Terminate()
        {
            Stop();

            // The flag is set before the signal, so the thread that wakes sees it and leaves its
            // loop; a frame already being computed is finished first.
            this.isTerminated = true;
            this.workEvent.Set();
        }

        #endregion // public methods

        #region properties

        public bool UseFadeInOut
        {
            get { return true; }
        }

        public event EventHandler Stopped;

        public bool IsColorDodgeLayer
        {
            get { return true; }
        }

        public UIElement LayerElement
        {
            get { return this; }
        }
        #endregion // properties
    }
}
