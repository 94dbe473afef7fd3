/*
 * Defines a rectangle graphic that supports an overlay and a corner style, and builds its outline
 * path from its bounds. GetGraphicsPath turns a zero-width or zero-height rectangle into a single
 * line. Otherwise it limits the corner amount to half the shorter side, then returns a rounded,
 * chamfered or plain rectangle path depending on CornerMode.
 */
using System;
using System.Drawing;
using System.Xml;

namespace MineTro.Data.Graphics
{
	/// <summary>
	/// Summary description for NMRectangle.
	/// </summary>
	[Serializable]
	public class NMRectangle : NMGraphic
	{
		#region Init

		public NMRectangle()
			: this(RectangleF.Empty)
		{
		}

		public NMRectangle(RectangleF bounds)
			: base(bounds)
		{
		}

		#endregion

		public override bool CanHaveOverlay
		{
			get
			{
				return true;
			}
		}

		#region GraphicClass

		public override GRAPHIC_CLASS GraphicClass
		{
			get
			{
				return GRAPHIC_CLASS.RECTANGLE;
			}
		}

		#endregion

		#region Paths

		public override System.Drawing.Drawing2D.GraphicsPath GetGraphicsPath()
		{
			// A flat rectangle cannot form a closed shape, so the path is one line from the
			// top-left to the bottom-right corner. For example, bounds (10,10,0,40) give a
			// vertical line from (10,10) to (10,50).
			if (Bounds.Width == 0 || Bounds.Height == 0)
			{
				System.Drawing.Drawing2D.GraphicsPath _path = new System.Drawing.Drawing2D.GraphicsPath();
				_path.AddLine(Bounds.Location, new PointF(Bounds.Right, Bounds.Bottom));
				return _path;
			}
			RectangleF r = Bounds;
			// This keeps the corners within half the shorter side. For example, a corner amount of
			// 20 on a 30 x 10 rectangle gives minSize 10 and cornerSize 5, so factor becomes 5.
			float minSize = (r.Size.Height < r.Size.Width) ? r.Size.Height : r.Size.Width;
			float cornerSize = minSize / 2f;
			float factor = CornerAmount;
			if (cornerSize < factor)
				factor = cornerSize;

			switch (CornerMode)
			{
				case MineTro.Data.CornerStyle.Rounded:
					return MineTro.Utils.Drawing.Drawing2D.GraphicsPathHelper.GetRoundedRectanglePath(r, factor);
				case MineTro.Data.CornerStyle.Chamfered:
					System.Drawing.Drawing2D.GraphicsPath p = new System.Drawing.Drawing2D.GraphicsPath();
					// The chamfer reuses the rounded path's points as a polygon, so they are
					// joined by straight segments instead of curves. The temporary path is
					// disposed once its points are copied.
					using (System.Drawing.Drawing2D.GraphicsPath p1 = MineTro.Utils.Drawing.Drawing2D.GraphicsPathHelper.GetRoundedRectanglePath(r, factor))
					{
						p.AddPolygon(p1.PathPoints);
					}
					return p;
				case MineTro.Data.CornerStyle.Square: 
				case MineTro.Data.CornerStyle.Angled: 
				default:
					p = new System.Drawing.Drawing2D.GraphicsPath();
					p.AddRectangle(Bounds);
					return p;
			}
		}

		#endregion

		public override bool CanHaveCorner
		{
			get
			{
				return true;
			}
		}

		#region Xml

		public override void WriteAdditionalXmlData(XmlWriter writer)
		{
			// Don't need to save anything at the moment, but maybe later
		}

		#endregion
	}
}
