using System;
using System.Windows;
using System.Windows.Media;
using Ext = MineTro.MediaLibrary.Data;

namespace MineTro.MediaLibrary
{
    /// <summary>
    /// Used as a simple <see cref="Ext.Element"/> presenter.
    /// </summary>
    public class MediaElementPresenter : FrameworkElement
    {
        /// <summary>
        /// <see cref="MediaElementProperty"/>
        /// </summary>
        public static readonly DependencyProperty MediaElementProperty =
            DependencyProperty.Register("MediaElement", typeof (Ext.Element), typeof (MediaElementPresenter),
                                        new FrameworkPropertyMetadata(null,
                                                                      FrameworkPropertyMetadataOptions.
                                                                          AffectsRender));

        #region Properties

        /// <summary>
        /// Gets or sets the media element.
        /// </summary>
        /// <value>The media element.</value>
        public Ext.Element MediaElement
        {
            get { return (Ext.Element) GetValue(MediaElementProperty); }
            set { SetValue(MediaElementProperty, value); }
        }
        #endregion

        /// <summary>
        /// Called when unhandled property changes are made.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.PropertyChangedCallback"/> that describes the dependency property that changed.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == MediaElementProperty)
            {
                var oldElement = e.OldValue as Ext.Element;
                if (oldElement != null)
                    oldElement.ImageSourceChanged -= OnElementImageSourceChanged;

                var newElement = e.NewValue as Ext.Element;
                if (newElement != null)
                    newElement.ImageSourceChanged += OnElementImageSourceChanged;
            }
        }

        /// <summary>
        /// When changing the image source, request the Control to be Rendered.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnElementImageSourceChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(RenderInvalidate));
        }

        /// <summary>
        /// Draws the content of a <see cref="T:System.Windows.FrameworkElement"/> object during the render pass of a <see cref="T:System.Windows.Controls.Panel"/> element.
        /// </summary>
        /// <param name="drawingContext">The <see cref="T:System.Windows.Media.DrawingContext"/> object to draw.</param>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            //Base Rendering
            base.OnRender(drawingContext);

            // Dont draw while the Image is degenerated.
            if (ActualWidth == 0 || ActualHeight == 0)
                return;

            //Draw a transparent background to fill the control space.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));

            if (MediaElement != null && MediaElement.ImageSource != null)
            {
                if (MediaElement.IsBackgroundImage)
                {
                    //Render the Image in Pattern- scaling both axis
                    Brush brush = GetTileBrush(MediaElement.ImageSource, 1, 0.5, ActualWidth, ActualHeight);
                    drawingContext.DrawRectangle(brush, null, new Rect(0, 0, ActualWidth, ActualHeight));
                }
                else
                {
                    //Display Mode
                    System.Windows.Media.Imaging.BitmapSource img = MediaElement.ImageSource;

                    //Handle Resize properly

                    double factorWidth = ActualWidth/img.Width;
                    double factorHeight = ActualHeight/img.Height;

                    var factor = Math.Min(factorWidth, factorHeight);
                    var adaptedWidth = img.Width*factor;
                    var adaptedHeight = img.Height*factor;

                    double centerX = ActualWidth - adaptedWidth;
                    double centerY = ActualHeight - adaptedHeight;

                    Rect dest = new Rect(centerX / 2, centerY / 2, adaptedWidth, adaptedHeight);
                    drawingContext.DrawImage(MediaElement.ImageSource, dest);
                }
            }
        }

        /// <summary>
        /// Creates a rectangle that tiles the image supplied onto that rectangle.
        /// </summary>
        /// <param name="backgroundImage">The background image.</param>
        /// <param name="intensity">The intensity.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <returns></returns>
        private static Brush GetTileBrush(ImageSource backgroundImage, double intensity, double scale, double width,
                                          double height)
        {
            //Sanity Check
            if (backgroundImage == null || intensity == 0 || scale == 0 || width == 0 || height == 0)
                return null;

            double viewportWidth = backgroundImage.Width*scale;
            double viewportHeight = backgroundImage.Height*scale;

            //Create the Tiled Brush
            ImageBrush tiledBrush = new ImageBrush(backgroundImage);
            tiledBrush.TileMode = TileMode.Tile;
            tiledBrush.ViewportUnits = BrushMappingMode.Absolute;
            tiledBrush.Viewport = new Rect(0.0, 0.0, viewportWidth,viewportHeight);

            //Determines the Position of the Brush
            //NOTE: Units are in Absolute values - so do not use Width/Height (which is Pixel Independent)
            tiledBrush.Transform = new TranslateTransform(width / 2.0 - viewportWidth / 2.0, height / 2.0 - viewportHeight / 2.0);
            tiledBrush.Opacity = intensity;

            //Draw the Brush
            return tiledBrush;
        }

        /// <summary>
        /// Proxy to call the Invalide Visual method.
        /// </summary>
        private void RenderInvalidate()
        {
            InvalidateVisual();
        }
    }
}
