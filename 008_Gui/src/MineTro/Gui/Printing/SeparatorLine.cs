/*
 * A one-pixel-high dark grey WinForms line: default size 100x1, equal minimum and maximum heights
 * fix the height at 1, and a maximum width of 0 leaves the width unlimited.
 */
using System.Drawing;
using System.Windows.Forms;
using MineTro.Utils;
namespace MineTro.GUI.Printing
{
	public class SeparatorLine
		: Control
    {
		public SeparatorLine()
		{
			this.BackColor = Color.DarkGray;
		}

		protected override Size DefaultSize
		{
			get
			{
				return new Size(100, 1);
			}
		}
		protected override Size DefaultMinimumSize
		{
			get
			{
				return new Size(5, 1);
			}
		}
		protected override Size DefaultMaximumSize
		{
			get
			{
				return new Size(0, 1);
			}
		}
    }
}
