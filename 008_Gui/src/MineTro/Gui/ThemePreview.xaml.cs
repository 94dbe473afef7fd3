/*
 * Renders a showcase map for the current Theme in the background and draws the resulting bitmap
 * centred in the control, scaled to keep its aspect ratio. Setting Theme or loading the control
 * calls UpdateImage. UpdateImage either takes a bitmap from a dictionary shared by all instances
 * or queues a new render. The render callback decodes the stream, caches the bitmap when
 * CacheImage is set, and shows it only if Theme has not changed since the request. IsImageReady
 * gates OnRender and toggles the wait animation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows;
using MineTro.Data;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;

namespace MineTro.Gui
{
    /// <summary>
    /// Interaction logic for ThemePreview.xaml
    /// </summary>
    public partial class ThemePreview : UserControl
    {
        /// <summary>
        /// Static, so every ThemePreview reuses bitmaps rendered by any other. This class only adds
        /// entries, keyed by Theme equality.
        /// </summary>
        static Dictionary<Theme, ImageSource> themeToRenderImageCache = new Dictionary<Theme, ImageSource>(); 

        ImageSource image;

        #region DependencyProperties
        public static readonly DependencyProperty RefreshImageOnResizeProperty = DependencyProperty.Register(
            "RefreshImageOnResize",
            typeof(bool),
            typeof(ThemePreview),
            new UIPropertyMetadata(false));

        public bool RefreshImageOnResize
        {
            get { return (bool)GetValue(RefreshImageOnResizeProperty); }
            set { SetValue(RefreshImageOnResizeProperty, value); }
        }
        
        /// <summary>
        /// If true, the theme images are cached so they don't need to be re-rendered each time. This also allows the images to be shared.
        /// </summary>
        public bool CacheImage
        {
            get { return (bool)GetValue(CacheImageProperty); }
            set { SetValue(CacheImageProperty, value); }
        }
        public static readonly DependencyProperty CacheImageProperty = DependencyProperty.Register(
            "CacheImage",
            typeof(bool),
            typeof(ThemePreview),
            new UIPropertyMetadata(true));

        void RenderMaps() 
        {
            if (Theme == null)
                return;

            // Captured so the callback can compare the theme it rendered against whatever Theme
            // holds when the callback runs.
            var theme = Theme;
            MemoryStream ms = new MemoryStream();
            var doc = new Document();

            // A single showcase map is attached to a fresh Document, and only doc.Maps[0] is
            // rendered.
            foreach (var map in new[] { ThemeHelper.CreateShowcaseMap(Theme, simple: false, addTopicNotesInstructions: false) })
            {
                doc.Maps.Add(map);
                map.Theme = Theme;
            }

            MapRenderer.AddToRenderQueue(doc.Maps[0], ms, () =>
            {
                // OnLoad copies the pixels out of the stream, so the stream can be disposed on the
                // next line. Freeze lets the frame be handed to the dispatcher thread.
                var frame = BitmapDecoder.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
                frame.Freeze();
                ms.Dispose();

                // BeginInvoke queues the work on this control's dispatcher, where dependency
                // properties may be read and set.
                Dispatcher.BeginInvoke(
                    (Action)(() =>
                    {
                        // The bitmap is cached even when it is stale, so switching back to that
                        // theme later skips rendering.
                        if (CacheImage)
                            themeToRenderImageCache[theme] = frame;

                        // A newer Theme was set while this one rendered, so its own render owns
                        // the display.
                        if (!Equals(theme, Theme))
                            return;

                        Image = frame;

                        IsImageReady = true;
                    }), DispatcherPriority.Normal, null);
            }, renderBackground: true);
        }
        #endregion

        #region IsImageReady DependencyProperty
        public bool IsImageReady
        {
            get { return (bool)GetValue(IsImageReadyProperty); }
            set { SetValue(IsImageReadyProperty, value); }
        }
        public static readonly DependencyProperty IsImageReadyProperty = DependencyProperty.Register(
            "IsImageReady",
            typeof(bool),
            typeof(ThemePreview),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        /// <summary>
        /// A plain field wrapper rather than a dependency property, so assigning it does not
        /// trigger a redraw by itself.
        /// </summary>
        private ImageSource Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
            }
        }

        #region Theme DependencyProperty
        public Theme Theme
        {
            get { return (Theme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register(
            "Theme",
            typeof(Theme),
            typeof(ThemePreview),
            new UIPropertyMetadata(
                null));

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == ThemeProperty)
            {
                UpdateImage();
            }

            else if (e.Property == IsImageReadyProperty)
            {
                // The wait animation is visible exactly while no image is ready.
                waitAnimation.Visibility = IsImageReady ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        void UpdateImage()
        {
            if (Theme != null && themeToRenderImageCache.ContainsKey(Theme))
            {
                Image = themeToRenderImageCache[Theme];
                IsImageReady = true;
                // Needed when switching between two cached themes. IsImageReady is already true,
                // so its AffectsRender flag would not fire.
                InvalidateVisual();
            }
            else
            {
                // Cleared first so OnRender draws nothing until the callback supplies the new
                // frame.
                IsImageReady = false;
                Image = null;

                RenderMaps();
            }
        }
        #endregion
        
        public ThemePreview()
        {
            InitializeComponent();

            // Smooths the downscaling of the rendered bitmap to the control size.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);        
            Loaded += OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateImage();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (RefreshImageOnResize)
            {
                // Resizing bypasses the cache and always renders again.
                IsImageReady = false;
                Image = null;

                RenderMaps();
            }
        }
        
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Image is null until ready, so drawing must stop here.
            if (!IsImageReady)
                return;

            Rect controlBounds = new Rect(0, 0, ActualWidth, ActualHeight);
            double imageWidth = Image.Width;
            double imageHeight = Image.Height;

            // Each side is first clamped to the control, then the shorter side is recomputed from
            // the image's ratio. For example, an 800×600 image in a 400×400 control gives 400 and
            // 400; since height is not greater than width, height becomes 400×600/800 = 300.
            double width = Math.Min(imageWidth, ActualWidth);
            double height = Math.Min(imageHeight, ActualHeight);

            if (height > width)
            {
                width = height * (imageWidth / imageHeight);
            }
            else
            {
                height = width * (imageHeight / imageWidth);
            }
            
            // The rectangle extends half the size each way from the control's centre.
            Rect imageBounds = new Rect(controlBounds.GetCenter() - new Vector(width / 2, height / 2), controlBounds.GetCenter() + new Vector(width / 2, height / 2));

            // The white backdrop shows through any transparent areas of the bitmap.
            drawingContext.DrawRectangle(Brushes.White, null, imageBounds);
            drawingContext.DrawImage(Image, imageBounds);
        }
    }
}
