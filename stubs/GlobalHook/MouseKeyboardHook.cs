// Stand-in for the global mouse and keyboard hook library: reports the mouse activity and released keys of this
// application while started, and can swallow mouse clicks.
using System.Windows.Forms;
using MineTro.Utils.Win32.GlobalHook;

namespace MineTro.Utils.Win32
{
    public class MouseKeyboardHook
    {
        private readonly MessageHook _hook;
        private bool _mouse;
        private bool _keyboard;

        public MouseKeyboardHook(bool installMouseHook, bool installKeyboardHook)
        {
            _hook = new MessageHook(OnMouse, OnKeyUp);
            if (installMouseHook || installKeyboardHook)
                Start(installMouseHook, installKeyboardHook);
        }

        public event MouseEventHandler OnMouseActivity;
        public event KeyEventHandler KeyUp;

        /// <summary>
        /// When set, mouse button presses and releases are reported but do not reach the window under the mouse.
        /// </summary>
        public bool SupressMouseClicks { get; set; }

        public void Start()
        {
            Start(true, true);
        }

        public void Start(bool installMouseHook, bool installKeyboardHook)
        {
            _mouse = installMouseHook;
            _keyboard = installKeyboardHook;
            _hook.Install();
        }

        public void Stop()
        {
            _hook.Uninstall();
        }

        private bool OnMouse(MouseEventExtArgs e)
        {
            var handler = OnMouseActivity;
            if (!_mouse || handler == null)
                return false;
            handler(this, e);
            return e.Handled || (SupressMouseClicks && e.Button != MouseButtons.None);
        }

        private void OnKeyUp(KeyEventArgs e)
        {
            var handler = KeyUp;
            if (_keyboard && handler != null)
                handler(this, e);
        }
    }
}
