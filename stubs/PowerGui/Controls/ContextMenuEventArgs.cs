// Stand-in for PowerGui.Controls (not served by any registry): a request for a context menu over a
// control at a point.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.Controls
{
	public class ContextMenuEventArgs : EventArgs
	{
		public ContextMenuEventArgs(ContextMenuReason reason, Control control, Point location)
		{
			Reason = reason;
			Control = control;
			Location = location;
		}

		public ContextMenuReason Reason { get; private set; }

		public Control Control { get; private set; }

		public Point Location { get; private set; }

		/// <summary>The location on the screen.</summary>
		public Point ScreenLocation
		{
			get { return Control.PointToScreen(Location); }
		}
	}
}
