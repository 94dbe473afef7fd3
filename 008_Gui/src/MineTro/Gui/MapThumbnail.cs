/*
 * Draws a map's preview image scaled to fit this element, centred, with its aspect ratio kept.
 * Setting Map calls MapPreview.GetPreview and stores the result in MapPreview. That preview's
 * ImageChanged event triggers a redraw, and OnRender then reads its current ImageSource.
 */
using System;
using System.Windows;
using System.Windows.Media;
using MineTro.Data;
namespace MineTro.GUI
{
	public class MapThumbnail
		: FrameworkElement
	{
		public static readonly DependencyProperty MapProperty =
			DependencyProperty.Register("Map",
			typeof(NMMap), typeof(MapThumbnail),
			new PropertyMetadata(null, OnMapChanged));

		#region Constructor

		MapPreview mapPreview;

		public MapThumbnail()
		{
			
		}

		#endregion

		public NMMap Map
		{
			get { return (NMMap)this.GetValue(MapProperty); }
			set { this.SetValue(MapProperty, value); }
		}
		static void OnMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			MapThumbnail thumb = (MapThumbnail)d;
			// get new preview control
			thumb.MapPreview =  MapPreview.GetPreview((NMMap)e.NewValue);
		}
		public MapPreview MapPreview
		{
			get { return mapPreview; }
			// Unhooks the previous preview before storing the new one, so a replaced preview no
			// longer repaints this element; a null preview is allowed and draws nothing.
			private set
			{
				if (mapPreview != null)
					mapPreview.ImageChanged -= mapPreview_ImageChanged;
				mapPreview = value;
				if (mapPreview != null)
					mapPreview.ImageChanged += mapPreview_ImageChanged;
				InvalidateVisual();
			}
		}

		void mapPreview_ImageChanged(object sender, EventArgs e)
		{
			this.InvalidateVisual();
		}

		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);
			MapPreview thumb= this.MapPreview;
			if (thumb == null) return;
			
			ImageSource image = thumb.ImageSource;
			if (image == null) return;
			
			double imageWidth = image.Width;
			double imageHeight = image.Height;
			Size size = this.RenderSize;
			
			double scaleWidth = size.Width / imageWidth;
			double scaleHeight = size.Height / imageHeight;
			// Taking the smaller ratio makes the whole image fit: a 200x100 element with a 400x100
			// image gives ratios 0.5 and 1, so 0.5 is used, drawing 200x50 at x=0, y=25.
			double scale = scaleWidth < scaleHeight ? scaleWidth : scaleHeight;
			
			double x = (size.Width - scale * imageWidth) / 2;
			double y = (size.Height - scale * imageHeight) / 2;
			Rect rect = new Rect(x, y, scale * imageWidth, scale * imageHeight);
			dc.DrawImage(image, rect);
		}
	}
}
