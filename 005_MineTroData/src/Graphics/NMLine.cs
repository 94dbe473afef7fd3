/*
 * A graphic drawn as one horizontal segment along the bottom edge of its bounds. Flipping and fill
 * are disabled: the getters return fixed values and the setters ignore their input. Short bounds
 * get a taller hit area so a thin line can still be clicked. Connection points are computed
 * against a zero-height rectangle lying on the bottom edge.
 */
using System;
using PowerGui;
using System.Drawing;
using System.Xml;
using System.Drawing.Drawing2D;

using MineTro.Data.Graphics;
using MineTro.Data.Utils;
using MineTro.Utils;

namespace MineTro.Data.Graphics
{
  [Serializable()]
  public class NMLine : NMGraphic
  {
    public NMLine() : base() { }
    public NMLine(RectangleF rect) : base(rect) { }

    public override GRAPHIC_CLASS GraphicClass
    {
      get { return GRAPHIC_CLASS.LINE; }
    }

    public override void WriteAdditionalXmlData(XmlWriter writer)
    {
    }

    /// <summary>
    /// The segment runs from bottom-left to bottom-right, so only the width and the bottom edge
    /// shape the line; the height does not.
    /// </summary>
    public override GraphicsPath GetGraphicsPath()
    {
      GraphicsPath path = new GraphicsPath();
      path.AddLine(new PointF(Bounds.Left, Bounds.Bottom), new PointF(Bounds.Right, Bounds.Bottom));
      return path; 
    }

    public override bool FlippedHorizontally
    {
      get  { return false; }
      set {  }
    }

    public override bool FlippedVertically
    {
      get  { return false; }
      set {  }
    }

    public override bool CanDrawFill()
    {
      return false;
    }

    public override bool DrawsFill
    {
      get
      {
        return false;
      }
      set
      {
      }
    }

    /// <summary>
    /// When the line is selected, a hit on any resize knob counts first. Bounds under 10 high are
    /// grown by the stroke width plus 8 and moved up by half of that, which centres the extra band
    /// on the original box. For example, Y 0, height 2 and stroke 2 give a test box at Y -5 with
    /// height 12.
    /// </summary>
    public override bool HitTest(PointF point, bool isSel)
    {
      if (isSel)
        if (KnobAt(point) != 0)
          return true;

      RectangleF tempBounds = Bounds;
      if (tempBounds.Height < 10)
      {
        tempBounds.Height += StrokeWidth + 8;
        tempBounds.Y -= StrokeWidth * 0.5f + 4;
      }
      return tempBounds.Contains(point);
    }

    public override TEXT_POSITION TextPosition
    {
      get { return TEXT_POSITION.ON_TOP; }
    }

    /// <summary>
    /// All knobs are offered only when the branch encloses an image. Otherwise only the middle-left
    /// and middle-right knobs are offered, so the line can be stretched in width only.
    /// </summary>
    public override NMKnobMasks KnobMask()
    {
      if (Branch != null && Branch.EnclosedImage != null)
        return NMKnobMasks.AllKnobs;
      return NMKnobMasks.MiddleLeft | NMKnobMasks.MiddleRight;
    }


    /// <summary>
    /// Collapses the bounds to zero height at the bottom edge so connection points land on the
    /// drawn segment, not on the box around it.
    /// </summary>
    public override PointF GetConnectionPoint(RectSide side, float position)
    {
      RectangleF rect = Bounds;
      rect = new RectangleF(new PointF(rect.X, rect.Bottom), new SizeF(rect.Width, 0));
      return GetConnectionPoint(side, position, rect);
    }

  }
}
