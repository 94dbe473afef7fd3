// Stand-in for the global mouse and keyboard hook library: mouse event data that a handler can mark as handled.
using System.Windows.Forms;

namespace MineTro.Utils.Win32.GlobalHook
{
    public class MouseEventExtArgs : MouseEventArgs
    {
        public MouseEventExtArgs(MouseButtons buttons, int clicks, int x, int y, int delta)
            : base(buttons, clicks, x, y, delta)
        {
        }

        /// <summary>
        /// Set by a handler to keep the click from reaching the window under the mouse.
        /// </summary>
        public bool Handled { get; set; }
    }
}
