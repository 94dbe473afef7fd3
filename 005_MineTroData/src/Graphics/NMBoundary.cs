/*
 * Exposes a branch's boundary as a selectable graphic whose shape comes from Branch.BoundaryPath()
 * and whose styling lives entirely in the branch's BoundarySettings. The graphic keeps no styling
 * state of its own: every styling getter reads the branch and every setter writes straight back to
 * it. Several setters couple flags, so a new fill colour switches fill drawing on and a new stroke
 * colour switches the stroke on and stops line-colour inheritance. Bounds and InternalOrdering
 * ignore writes, and reflection, z-order changes and knobs are turned off.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Xml.XPath;
using MineTro.Data.Utils;
using MineTro.Utils;

namespace MineTro.Data.Graphics
{
    /// <summary>
    /// Most members dereference Branch without a null check, so the graphic must be attached to a
    /// branch before its path or styling is used; only Bounds tolerates a null Branch.
    /// </summary>
    [Serializable]
    public class NMBoundary : NMGraphic
    {
        public override GRAPHIC_CLASS GraphicClass
        {
            get { return GRAPHIC_CLASS.BOUNDARY; }
        }

        /// <summary>
        /// Detaching only clears the branch's HasBoundary flag; nothing here resets the values held
        /// in BoundarySettings.
        /// </summary>
        public override void Detach()
        {
            Branch.HasBoundary = false;
        }

        public override bool CanBeSelected()
        {
            return true;
        }

        public override bool CanHaveReflection
        {
            get
            {
                return false;
            }
        }

        public override GraphicsPath GetGraphicsPath()
        {
            return Branch.BoundaryPath();
        }

        public override bool CanAdjustZOrder
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns Empty when there is no branch, the branch has no boundary, or its path has no
        /// points; otherwise the box around the path points. The setter does nothing because the
        /// extent always follows the branch's path.
        /// </summary>
        public override RectangleF Bounds
        {
            get
            {
                if (Branch == null ||
                    !Branch.HasBoundary ||
                    GetGraphicsPath().PointCount == 0)
                {
                    return RectangleF.Empty;
                }

                // GetGraphicsPath is called again here, so the branch is asked for its path a
                // second time.
                return Geometry.GetBounds(GetGraphicsPath().PathPoints);
            }
            set
            {
                //noop
            }
        }

        public override NMKnobMasks KnobMask()
        {
            return NMKnobMasks.NoneMask;
        }

        public override int InternalOrdering
        {
            get
            {
                // The smallest int, so in an ascending comparison it orders ahead of any other
                // graphic's value.
                return Int32.MinValue;
            }
            set
            {
                //noop
            }
        }

        public override void WriteXml(XmlWriter writer, string elementName)
        {
            //Boundary isn't saved directly
            //It is saved within each branch's xml
        }

        #region Styling

        #region Fill

        public override bool DrawsFill
        {
            get
            {
                return Branch.BoundarySettings.DrawsFill;
            }
            set
            {
                Branch.BoundarySettings.DrawsFill = value;
            }
        }

        #endregion Fill

        #region Stroke

        public override bool DrawsStroke
        {
            get
            {
                return Branch.BoundarySettings.DrawsLine;
            }
            set
            {
                Branch.BoundarySettings.DrawsLine = value;
            }
        }

        public override Color FillColor
        {
            get
            {
                return Branch.BoundarySettings.FillColor;
            }
            set
            {
                // Only a real change enables fill; assigning the colour already stored leaves
                // DrawsFill as it was, so fill that was turned off stays off.
                if (Branch.BoundarySettings.FillColor != value)
                {
                    Branch.BoundarySettings.FillColor = value;
                    DrawsFill = true;
                }
            }
        }

        public override Color StrokeColor
        {
            get
            {
                return Branch.BoundarySettings.LineColor;
            }
            set
            {
                // A new line colour turns the stroke on and ends line-colour inheritance so the
                // chosen colour is the one in effect; assigning the same colour changes neither
                // flag.
                if (Branch.BoundarySettings.LineColor != value)
                {
                    Branch.BoundarySettings.LineColor = value;
                    DrawsStroke = true;
                    InheritsStroke = false;
                }
            }
        }

        public override LineStyle StrokeStyle
        {
            get
            {
                return Branch.BoundarySettings.LineStyle;
            }
            set
            {
                if (Branch.BoundarySettings.LineStyle != value)
                {
                    Branch.BoundarySettings.LineStyle = value;
                }
            }
        }

        public override float StrokeWidth
        {
            get
            {
                return Branch.BoundarySettings.LineWidth;
            }
            set
            {
                if (Branch.BoundarySettings.LineWidth != value)
                {
                    Branch.BoundarySettings.LineWidth = value;
                }
            }
        }

        #endregion Stroke

        #region Corner

        public override CornerStyle CornerMode
        {
            get
            {
                return Branch.BoundarySettings.CornerStyle;
            }
            set
            {
                if (Branch.BoundarySettings.CornerStyle != value)
                {
                    Branch.BoundarySettings.CornerStyle = value;
                }
            }
        }

        public override float CornerAmount
        {
            get
            {
                return Branch.BoundarySettings.CurveRadius;
            }
            set
            {
                if (Branch.BoundarySettings.CurveRadius != value)
                {
                    Branch.BoundarySettings.CurveRadius = value;
                }
            }
        }

        #endregion Corner

        /// <summary>
        /// Declared virtual rather than override, and written unconditionally, unlike the guarded
        /// setters above.
        /// </summary>
        public virtual float Margin
        {
            get
            {
                return Branch.BoundarySettings.Margin;
            }
            set
            {
                Branch.BoundarySettings.Margin = value;
            }
        }

        #region Inheritance

        public override bool InheritsStroke
        {
            get
            {
                return Branch.BoundarySettings.InheritsLineColor;
            }
            set
            {
                // Turning inheritance on also turns the stroke on; turning it off leaves
                // DrawsStroke unchanged.
                Branch.BoundarySettings.InheritsLineColor = value;
                if (value)
                    DrawsStroke = true;
            }
        }

        /// <summary>
        /// Fill inheritance isn't stored: the getter is always false, setting true just switches
        /// fill drawing off, and setting false does nothing.
        /// </summary>
        public override bool InheritsFill
        {
            get
            {
                return false;
            }
            set
            {
                if (value)
                    DrawsFill = false;
            }
        }

        #endregion Inheritance

        #endregion Styling

        #region Feature Availability

        public override bool CanHaveCorner
        {
            get
            {
                return true;
            }
        }

        #endregion Feature Availability
    }
}
