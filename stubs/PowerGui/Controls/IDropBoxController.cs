// Stand-in for PowerGui.Controls (not served by any registry): what a drop box shows: its value,
// painted in the box, and the panel that drops down to change it.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.Controls
{
	public interface IDropBoxController
	{
		Control DropPanel { get; }

		/// <summary>Raised when the panel is done, which closes it.</summary>
		event EventHandler EditingStopped;

		void OnPaintValue(PaintEventArgs e, Rectangle rect);
	}
}
