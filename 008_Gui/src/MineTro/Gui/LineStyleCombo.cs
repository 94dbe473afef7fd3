/*
 * An owner-drawn drop-down list for choosing a line style. LoadData fills it with seven LineStyle
 * values, and SelectedLine reads or sets the choice. Measuring and drawing ignore the stored item:
 * each turns the row index into a LineStyle and asks GetImage for that style's bitmap from MsgStr.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MineTro.Data;

namespace MineTro.GUI
{
	public class LineStyleCombo : System.Windows.Forms.ComboBox
	{
		public LineStyleCombo()
		{
			this.DrawMode = DrawMode.OwnerDrawFixed;
			this.DropDownStyle = ComboBoxStyle.DropDownList;
		}

		public void LoadData()
		{
			// Drawing picks images by row position, so a row shows the image for (LineStyle)(row +
			// 1), not for the value stored in that row.
			object[] items = new object[]{LineStyle.Style,LineStyle.Bezier,LineStyle.UsBendedTop,LineStyle.UsBendedRight,LineStyle.UsBendedBottom,LineStyle.UsBendedLeft,LineStyle.UsStraight};
			this.Items.AddRange(items);
		}

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public  LineStyle SelectedLine
		{
			get
			{
				object o=this.SelectedItem;
				if(o is LineStyle)
				{
					return (LineStyle)o;
				}
				// Returned when nothing is selected, so callers get a style even with an empty
				// selection.
				return LineStyle.UsTransverse;
			}
			set
			{
				this.SelectedItem=value;
			}
		}

		private Bitmap GetImage(LineStyle style)
		{
			switch(style)
			{
				case LineStyle.Style:
					return MsgStr.LineStyle1;
				case LineStyle.Bezier:
					return MsgStr.LineStyle2;
				case LineStyle.UsBendedTop:
					return MsgStr.LineStyle3;
				case LineStyle.UsBendedRight:
					return MsgStr.LineStyle4;
				case LineStyle.UsBendedBottom:
					return MsgStr.LineStyle5;
				case LineStyle.UsBendedLeft:
					return MsgStr.LineStyle6;
				case LineStyle.UsStraight:
					return MsgStr.LineStyle7;
				case LineStyle.UsTransverse:
					return MsgStr.LineStyle8;
				default:
					// A value with no case of its own shows the first style's image.
					return MsgStr.LineStyle1;
			}
		}

		protected override void OnMeasureItem(MeasureItemEventArgs e)
		{
			base.OnMeasureItem (e);
			int index=e.Index;
			// Clamping keeps the index between 0 and 7. For example, index -1 becomes 0, and the
			// cast then gives (LineStyle)1.
			if(index<0)
				index=0;
			if(index>7)
				index=7;
			Bitmap img = GetImage((LineStyle)index+1);
			// The extra 4 pixels allow the 2-pixel offset used when drawing, plus the same margin
			// on the far side.
			e.ItemHeight=img.Height+4;
			e.ItemWidth=img.Width+4;
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			base.OnDrawItem (e);
			e.DrawBackground();
			e.DrawFocusRectangle();
			int index=e.Index;
			if(index<0)
				index=0;
			if(index>7)
				index=7;
			Bitmap img = GetImage((LineStyle)index+1);
			e.Graphics.DrawImage(img,e.Bounds.X+2,e.Bounds.Y+2);
		}
	}
}
