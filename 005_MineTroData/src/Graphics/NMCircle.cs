using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;

namespace MineTro.Data.Graphics
{
	/// <summary> Represents an oval object. </summary>
	[Serializable]
	public class NMCircle : NMGraphic
	{
		#region ° Construction ° 

		/// <summary> Initializes a new instance of the <see cref="NMCircle" /> class. </summary>
		public NMCircle() : this(RectangleF.Empty) {}

		/// <summary> Initializes a new instance of the <see cref="NMCircle" /> class. </summary>
		/// <param name="bounds">Bounding box coordinates.</param>
		public NMCircle(RectangleF bounds) : base(bounds)
		{
			DrawsFill = true;
		}
		#endregion

		/// <summary> Are new symbols and overlays permitted for this node type? </summary>
		public override bool CanHaveOverlay { get { return true; } }

		/// <summary> Shape briefcode. </summary>
		public override GRAPHIC_CLASS GraphicClass { get { return GRAPHIC_CLASS.OVAL; } }

		public RectangleF GetCircleBounds()
        {
            RectangleF circleBounds = this.Bounds;

            if (this.Branch != null && this.Branch.MainGraphic == this)
            {
                RectangleF textArea = this.Branch.EnclosedTextArea.Bounds;

                switch (this.Branch.TextRelativePosition)
                {
                    case TextRelativePosition.Above:
                        circleBounds.Y += textArea.Height + 3f;
                        circleBounds.Height -= (textArea.Height + 3f);
                        break;
                    case TextRelativePosition.Below:
                        circleBounds.Height -= (textArea.Height + 3f + 3f);
                        break;
                    default:
                        break;
                }
            }
            return circleBounds;
        }

		/// <summary> Gets a point on an endpoint of the bounding box of the graphic. </summary>
		/// <param name="side">Indicates which side of the node box to get the point for.</param>
		/// <param name="position">Relative position of desired point on a given side. <b>Zero</b> means the top/left corner, and <b>one</b> means the bottom/right corner.</param>
		public override PointF GetConnectionPoint(RectSide side, float position)
		{
			RectangleF circleBounds = this.Bounds;
			switch (side)
			{
				case RectSide.Left:
				case RectSide.Right: circleBounds = GetCircleBounds(); break;
			}
			return NMGraphic.GetConnectionPoint(side, position, circleBounds);
		}

        public override void WriteAdditionalXmlData(XmlWriter writer)
        {
        }

        public override System.Drawing.Drawing2D.GraphicsPath GetGraphicsPath()
        {
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            path.AddEllipse(GetCircleBounds());
            return path;
        }
	}
}
