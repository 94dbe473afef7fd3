/*
 * Draws a scaled-down overview of a NovaView's map and moves that view when the user clicks or
 * drags on it. The View and Map setters subscribe to the document, scroll and InvalidateArea
 * events, whose handlers only call Invalidate, so OnPaint redraws from the current view state.
 */
using DevComponents.DotNetBar;
using MineTro.Data;
using MineTro.Data.Graphics;
using NMImage = MineTro.Data.Graphics.NMImage;
using MineTro.Utils;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MineTro.GUI
{
	public class NavigatorView : Control
	{
		public NavigatorView()
		{
			BackColor = Color.White;
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
		}

		protected override Size DefaultSize
		{
			get { return new Size(240, 120); }
		}

		NovaView view;

		public NovaView View
		{
			get { return view; }
			// Handlers come off the old view before the new one is stored, so a replaced view
			// stops repainting this control.
			set
			{
				if (view != null)
				{
					view.DocumentChanged -= view_DocumentChanged;
					view.Scrolled -= view_Scrolled;
				}
				view = value;
				Map = view == null ? null : view.Map;
				if (view != null)
				{
					view.DocumentChanged += view_DocumentChanged;
					view.Scrolled += view_Scrolled;
				}
			}
		}

		void view_DocumentChanged(object sender, System.EventArgs e)
		{
			Map = View.Map;
		}

		NMMap map;

		NMMap Map
		{
			get { return map; }
			// Same swap pattern as View, and the final Invalidate also clears the drawing when the
			// map becomes null.
			set
			{
				if (map != null)
				{
					map.InvalidateArea -= map_InvalidateArea;
				}
				map = value;
				if (map != null)
				{
					map.InvalidateArea += map_InvalidateArea;
				}
				Invalidate();
			}
		}

		void view_Scrolled(object sender, System.EventArgs e)
		{
			Invalidate();
		}

		void map_InvalidateArea(object sender, GenericRoutedEventArgs<RectangleF> e)
		{
			Invalidate();
		}

		void HViewChanged(NovaView view)
		{
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (View == null)
				return;
			NMMap map = View.Map;
			if (map == null)
				return;
			SizeF mapSize = View.AutoScrollMinSize;
			// Scales each axis separately: a 2400×1200 area in a 240×120 control gives 0.1 on
			// both, and unequal proportions stretch the drawing.
			e.Graphics.ScaleTransform(Width / mapSize.Width, Height / mapSize.Height);
			foreach(NMGraphic graphic in map.AllGraphics())
			{
				if (graphic is NMImage)
				{
					e.Graphics.FillRectangle(Brushes.DarkGray, graphic.Bounds);
				}
				else if (graphic is NMTextArea)
				{
					NMTextArea textArea = (NMTextArea) graphic;
					if (!textArea.ShouldDrawFlexiText)
						using (Brush cross = new HatchBrush(HatchStyle.Wave, Color.Gray))
							e.Graphics.FillRectangle(cross, graphic.Bounds);
				}
				else
				{
					using (GraphicsPath path = graphic.GetGraphicsPath())
					{
						// Adding 5 map units to the stroke width keeps half a pixel extra at 0.1
						// scale.
						if (graphic.DrawsStroke)
							using (Pen thickgraphic = new Pen(Color.Black, 5 + graphic.StrokeWidth))
								e.Graphics.DrawPath(thickgraphic, path);
						// don't fill lines because it is lame if the line is slightly not ideal
						if (!(graphic is NMLinkLine))
							e.Graphics.FillPath(Brushes.Black, path);
					}
				}
			}
			e.Graphics.DrawRectangle(Pens.Blue, Rectangle.Ceiling(View.AutoScrollArea));
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			MouseTo(e.Location);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			// Moves only while the button is held, because the control captures the mouse after
			// MouseDown.
			if (!Capture)
				return;
			MouseTo(e.Location);
		}

		private void MouseTo(Point p)
		{
			if (View == null || View.Map == null)
				return;
			// Inverse of the paint scale, multiplying before the integer division: with 2400 map
			// units across 240 pixels, p.X 120 gives 1200 as the new centre.
			int x = p.X * View.AutoScrollMinSize.Width / Width;
			int y = p.Y * View.AutoScrollMinSize.Height / Height;
			View.Center(new PointF(x, y));
		}
	}
}
