// Stand-in for the global mouse and keyboard hook library. No system-wide hook is installed:
// the mouse and keyboard messages of this application's own message loop are filtered instead.
using System;
using System.Windows.Forms;

namespace MineTro.Utils.Win32.GlobalHook
{
    internal sealed class MessageHook : IMessageFilter
    {
        private const int WM_KEYUP = 0x101, WM_MOUSEMOVE = 0x200, WM_LBUTTONDOWN = 0x201, WM_LBUTTONUP = 0x202,
            WM_RBUTTONDOWN = 0x204, WM_RBUTTONUP = 0x205;

        private readonly Func<MouseEventExtArgs, bool> _mouse;
        private readonly Action<KeyEventArgs> _keyUp;
        private bool _installed;

        public MessageHook(Func<MouseEventExtArgs, bool> mouse, Action<KeyEventArgs> keyUp)
        {
            _mouse = mouse;
            _keyUp = keyUp;
        }

        public void Install()
        {
            if (_installed)
                return;
            Application.AddMessageFilter(this);
            _installed = true;
        }

        public void Uninstall()
        {
            if (!_installed)
                return;
            Application.RemoveMessageFilter(this);
            _installed = false;
        }

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_KEYUP)
            {
                _keyUp(new KeyEventArgs((Keys)(int)m.WParam | Control.ModifierKeys));
                return false;
            }
            MouseButtons button;
            int clicks;
            switch (m.Msg)
            {
                case WM_MOUSEMOVE: button = MouseButtons.None; clicks = 0; break;
                case WM_LBUTTONDOWN: case WM_LBUTTONUP: button = MouseButtons.Left; clicks = m.Msg == WM_LBUTTONDOWN ? 1 : 0; break;
                case WM_RBUTTONDOWN: case WM_RBUTTONUP: button = MouseButtons.Right; clicks = m.Msg == WM_RBUTTONDOWN ? 1 : 0; break;
                default: return false;
            }
            var position = Control.MousePosition;
            return _mouse(new MouseEventExtArgs(button, clicks, position.X, position.Y, 0));
        }
    }
}
