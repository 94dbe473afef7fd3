/*
 * Defines an image graphic that can be resized from its knobs while keeping the picture's natural
 * width-to-height ratio. It reports no stroke and no fill, allows a picture, corner and
 * reflection, and writes no extra XML data. Resizing goes through MoveWithKnobImpl. Without a
 * ratio lock or an image it hands the work to the base class. Otherwise it rebuilds the bounds
 * from the knob and pointer, turns negative sizes into flips, and assigns Bounds once.
 */
#define WPF
using System;
using System.Xml;
using System.Drawing;

namespace MineTro.Data.Graphics
{
	[Serializable]
	public class NMImage : NMGraphic
	{
		public NMImage()
		{
		}
		public NMImage(RectangleF bounds) : base(bounds)
		{
		}
		public override GRAPHIC_CLASS GraphicClass { get { return GRAPHIC_CLASS.IMAGE; } }

		public override void WriteAdditionalXmlData(XmlWriter writer)
		{

		}
		public override bool CanHavePicture { get { return true; } }
		/// <summary>
		/// The setter discards any value, so this always reads false, matching CanDrawStroke.
		/// </summary>
		public override bool DrawsStroke
		{
			get
			{
				return false;
			}
			set
			{
			}
		}
		public override bool CanDrawStroke()
		{
			return false;
		}


		/// <summary>
		/// As with DrawsStroke, assignments are ignored and the fill is always reported as off.
		/// </summary>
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

		public override bool CanDrawFill()
		{
			return false;
		}



		public override bool CanHaveCorner { get { return true; } }
		public override bool CanHaveReflection { get { return true; } }
		/// <summary>
		/// Not selectable when it wraps an enclosed graphic or when it is the image enclosed by its
		/// own branch; Navigation.NextGraphic skips graphics that return false here.
		/// </summary>
		public override bool CanBeSelected()
		{
			if (EnclosedGraphic !=null)
				return false;
			
			if (Branch != null && Branch.EnclosedImage == this)
				return false;

			return true;
		}
		protected override void MoveWithKnobImpl(ref NMKnob knob, PointF point, bool natRatio)
		{
			
			RectangleF bounds = this.Bounds;
			RectangleF oldBounds = bounds;
			Image myImage = this.Image;
			if (!natRatio || myImage == null)
			{
				base.MoveWithKnobImpl(ref knob, point, natRatio);
				return;
			}
			// The picture's natural pixel size; its ratio drives every case below.
			SizeF natSize = new SizeF(myImage.Width, myImage.Height);

			switch (knob)
			{
				case NMKnob.MiddleLeft :
					// Width is taken from the old Right before X moves, because Right is X plus
					// Width and would shift if X were set first.
					bounds.Width = bounds.Right - point.X;
					bounds.X = point.X;

					bounds.Height = natSize.Height*bounds.Width/natSize.Width;
					bounds.Y -= (bounds.Height - oldBounds.Height)/2;

					break;
				case NMKnob.MiddleRight :
					bounds.Width = point.X - bounds.X;
					bounds.Height = natSize.Height*bounds.Width/natSize.Width;
					// Side knobs re-center the other axis. With a 200x100 image, bounds
					// (0,0,200,100) and MiddleRight dragged to X=100, the width becomes 100, the
					// height 50, and Y moves down by 25.
					bounds.Y -= (bounds.Height - oldBounds.Height)/2;
					break;
				case NMKnob.UpperMiddle :
					bounds.Height = bounds.Bottom - point.Y;
					bounds.Y = point.Y;

					bounds.Width = natSize.Width*bounds.Height/natSize.Height;
					bounds.X -= (bounds.Width - oldBounds.Width)/2;
					break;
				case NMKnob.LowerMiddle :
					bounds.Height = point.Y - bounds.Y;
					bounds.Width = natSize.Width*bounds.Height/natSize.Height;
					bounds.X -= (bounds.Width - oldBounds.Width)/2;
					break;
				case NMKnob.UpperLeft :

					// Corner knobs work out the scale each axis would need and use the smaller
					// one, so the result fits inside the dragged box. With a 200x100 image, bounds
					// (0,0,200,100) and UpperLeft dragged to (50,40), the scales are 0.75 and 0.6,
					// so the height wins: 120x60 at (80,40), with the lower-right corner kept
					// fixed.
					float septdw1 = (bounds.Right - point.X) / natSize.Width;
					float septdh1 = (bounds.Bottom - point.Y) / natSize.Height;

					if (septdw1 < septdh1)
					{
						bounds.Width = bounds.Right - point.X;
						bounds.X = point.X;
						bounds.Height = natSize.Height * septdw1;
						bounds.Y = oldBounds.Bottom - bounds.Height;
					}
					else
					{
						bounds.Height = bounds.Bottom - point.Y;
						bounds.Y = oldBounds.Bottom - bounds.Height;
						bounds.Width = natSize.Width * septdh1;
						bounds.X = oldBounds.Right - bounds.Width;
					}
					break;
				case NMKnob.UpperRight :
					float septdw2 = (point.X - bounds.X) / natSize.Width;
					float septdh2 = (bounds.Bottom - point.Y) / natSize.Height;
					if (septdw2 < septdh2)
					{
						bounds.Width = point.X - bounds.X;
						bounds.Height = natSize.Height * septdw2;
						bounds.Y = oldBounds.Bottom - bounds.Height;
					}
					else
					{
						bounds.Height = bounds.Bottom - point.Y;
						bounds.Y = oldBounds.Bottom - bounds.Height;
						bounds.Width = natSize.Width * septdh2;
					}
					break;
				case NMKnob.LowerLeft :
					float septdw3 = (bounds.Right - point.X) / natSize.Width;
					float septdh3 = (point.Y - bounds.Y) / natSize.Height;
					if (septdw3 < septdh3)
					{
						bounds.Width = bounds.Right - point.X;
						bounds.X = point.X;
						bounds.Height = natSize.Height * septdw3;
					}
					else
					{
						bounds.Height = point.Y - bounds.Y;
						bounds.Width = natSize.Width * septdh3;
						bounds.X = oldBounds.Right - bounds.Width;
					}
					break;
				case NMKnob.LowerRight :
					float septdw4 = (point.X - bounds.X) / natSize.Width;
					float septdh4 = (point.Y - bounds.Y) / natSize.Height;
					if (septdw4 < septdh4)
					{
						bounds.Width = point.X - bounds.X;
						bounds.Height = natSize.Height * septdw4;
					}
					else
					{
						bounds.Height = point.Y - bounds.Y;
						bounds.Width = natSize.Width * septdh4;
					}
					break;
			}


			// A negative size means the pointer crossed the opposite edge. The size is made
			// positive, the origin moved back, the knob swapped for its mirror and the flip flag
			// toggled, so the next drag continues correctly. With side knobs a negative width also
			// makes the derived height negative, so both flips can happen.
			if (bounds.Width < 0.0)
			{
				knob = FlipKnob(knob, true);
				bounds.Width = -bounds.Width;
				bounds.X -= bounds.Width;
				this.FlippedHorizontally = !this.FlippedHorizontally;
			}
            if (bounds.Height < 0.0)
			{
				knob = FlipKnob(knob, false); 
				bounds.Height = -bounds.Height;
				bounds.Y -= bounds.Height;				
				this.FlippedVertically = !this.FlippedVertically;
			}
			this.Bounds = bounds;
		}
	}
}
