using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MineTro.MainApplication.MapGallery
{
    /// <summary>
    /// Shows the gallery's large preview picture, scaled to fit.
    /// </summary>
    public class BigImageContainer : Border
    {
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(BigImageContainer), new PropertyMetadata(null, OnImageChanged));

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BigImageContainer)d).Child = new Image { Source = (ImageSource)e.NewValue, Stretch = Stretch.Uniform };
        }
    }
}
