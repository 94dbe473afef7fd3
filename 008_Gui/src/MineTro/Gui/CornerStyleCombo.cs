/*
 * Shows three corner styles as a non-editable drop-down that draws each entry as a picture instead
 * of text. The constructor turns on fixed-height owner drawing and LoadData supplies the items.
 * SelectedCorner reads and writes the choice. The measure and draw overrides turn an item's index
 * into a CornerStyle and get its bitmap from GetImage.
 */
using System;
using System.Windows.Forms;
using MineTro.GUI.Properties;
using System.ComponentModel;
using MineTro.Data;
using System.Drawing;

namespace MineTro.GUI
{
	public class CornerStyleCombo : ComboBox
	{
		public CornerStyleCombo()
		{
			DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			DropDownStyle = ComboBoxStyle.DropDownList;
		}

		public void LoadData()
		{
			// OnMeasureItem and OnDrawItem cast the item index straight to CornerStyle, so an
			// entry's picture comes from its position in this array and not from the item itself;
			// keep this order in step with that cast.
			CornerStyle[] corner = new CornerStyle[] { default(CornerStyle), CornerStyle.Tiny, CornerStyle.Medium };
			DataSource = corner;
		}


		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CornerStyle SelectedCorner
		{
			get
			{
				object item = SelectedItem;
				if (item is CornerStyle)
				{
					return (CornerStyle)item;
				}
				// Used when nothing is selected (SelectedItem is null) or the item is not a
				// CornerStyle, so the getter never throws.
				return default(CornerStyle);
			}
			set { SelectedItem = value; }
		}

		private Bitmap GetImage(CornerStyle style)
		{
			switch (style)
			{
				case CornerStyle.Tiny:
					return MsgStr.MarginCornerStyle1;
				case CornerStyle.Medium:
					return MsgStr.MarginCornerStyle2;
				default:
					return MsgStr.MarginCornerStyle0;
			}
		}

		#region Owner Draw
		protected override void OnMeasureItem(MeasureItemEventArgs e)
		{
			base.OnMeasureItem(e);

			int index = e.Index;
			// An index of -1, which the control passes when there is no item, is clamped to 0 so
			// the default picture is used. Indexes above 2 fall back to the last style.
			if (index < 0) index = 0;
			if (index > 2) index = 2;
			Bitmap img = GetImage((CornerStyle)index);
			// Two pixels of padding on each side; OnDrawItem draws the image at a 2-pixel offset
			// to match.
			e.ItemHeight = img.Height + 4;
			e.ItemWidth = img.Width + 4;
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			base.OnDrawItem(e);

			e.DrawBackground();
			e.DrawFocusRectangle();

			int index = e.Index;
			// Same clamping as OnMeasureItem, so the drawn image is the one the item was measured
			// for.
			if (index < 0) index = 0;
			if (index > 2) index = 2;
			Bitmap img = GetImage((CornerStyle)index);
			e.Graphics.DrawImage(img, e.Bounds.X + 2, e.Bounds.Y + 2);
		}
		#endregion
	}
}
