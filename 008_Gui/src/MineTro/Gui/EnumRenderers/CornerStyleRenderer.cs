/*
 * Draws a small preview of a corner style as the top and right edges of a box meeting at the
 * top-right corner. The corner can be square, a quarter-ellipse arc or a straight diagonal cut.
 * CornerStyle, RadiusX and RadiusY are dependency properties flagged AffectsRender, so setting any
 * of them triggers a new OnRender pass with the current RenderSize.
 */
using System.Windows;
using System.Windows.Media;

using MineTro.Data;

namespace MineTro.GUI.EnumRenderers {
	public class CornerStyleRenderer : FrameworkElement {
		
		public CornerStyleRenderer() {
			// Keeps at least a 10 by 10 area so the corner and its default 7-unit radii fit.
			MinHeight = 10;
			MinWidth = 10;
		}
		
		
		// Dependency properties
		public static readonly DependencyProperty CornerStyleProperty =
			DependencyProperty.Register("CornerStyle", typeof(CornerStyle), typeof(CornerStyleRenderer),   
				new FrameworkPropertyMetadata(CornerStyle.Squared, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty RadiusXProperty =
			DependencyProperty.Register("RadiusX", typeof(double), typeof(CornerStyleRenderer),   
				new FrameworkPropertyMetadata(7.0, FrameworkPropertyMetadataOptions.AffectsRender));
		
		public static readonly DependencyProperty RadiusYProperty =
			DependencyProperty.Register("RadiusY", typeof(double), typeof(CornerStyleRenderer), 
				new FrameworkPropertyMetadata(7.0, FrameworkPropertyMetadataOptions.AffectsRender));

		
		// Properties
		public CornerStyle CornerStyle {
			get { return (CornerStyle)GetValue(CornerStyleProperty); }
			set { SetValue(CornerStyleProperty, value); }
		}

		public double RadiusX {
			get { return (double)GetValue(RadiusXProperty); }
			set { SetValue(RadiusXProperty, value); }
		}

		public double RadiusY {
			get { return (double)GetValue(RadiusYProperty); }
			set { SetValue(RadiusYProperty, value); }
		}


		// Rendering
		protected override void OnRender(DrawingContext dc) {
			base.OnRender(dc);

			Size sz = RenderSize;
			
			// Stroke thickness of 2, reused below to widen the clip so the stroke is not cut off.
			double ih = 2.0;
			
			Pen p = new Pen(Brushes.Black, ih);

			double rx = RadiusX;
			double ry = RadiusY;
				
			switch (CornerStyle) {
				case CornerStyle.Squared:
				// Squared also handles any value without its own case: two straight edges meeting
				// exactly at the corner.
				default:
					// Top
					dc.DrawLine(p, new Point(0, 0), new Point(sz.Width, 0));
					
					// Right
					dc.DrawLine(p, new Point(sz.Width, 0), new Point(sz.Width, sz.Height));
					break;
				// The top edge stops rx short of the right side and the right edge starts ry down,
				// leaving the gap the arc fills.
				case CornerStyle.Rounded:
					// Top
					dc.DrawLine(p, new Point(0, 0), new Point(sz.Width - rx, 0));
					
					// Right
					dc.DrawLine(p, new Point(sz.Width, ry), new Point(sz.Width, sz.Height));
					
					// The corner
					dc.PushClip(new RectangleGeometry(new Rect(sz.Width - rx, -ih/2, rx+ih, ry+ih)));
					// The clip pushed above spans x from width - rx to width + ih and y from -ih/2
					// to ry + ih/2, so only the top-right quarter of the ellipse centred at (width
					// - rx, ry) shows. For example, width 40 with radii 7 clips x 33 to 42 and y
					// -1 to 8.
					dc.DrawEllipse(null, p, new Point(sz.Width-rx, ry), rx, ry);
					// Removes the clip so it does not affect later drawing in this context.
					dc.Pop();
					break;
				case CornerStyle.Reverse:
				// Both reverse styles are drawn the same way, with a straight diagonal from (width
				// - rx, 0) to (width, ry) in place of the arc.
				case CornerStyle.ReverseRounded:
					// Top
					dc.DrawLine(p, new Point(0, 0), new Point(sz.Width - rx, 0));
					
					// Corner
					dc.DrawLine(p, new Point(sz.Width - rx, 0), new Point(sz.Width, ry));
					
					// Right
					dc.DrawLine(p, new Point(sz.Width, ry), new Point(sz.Width, sz.Height));
					break;
			}
		}
	}

}
