// Stand-in for the global mouse and keyboard hook library: raises KeyUp for the keys released in this application.
using System.Windows.Forms;

namespace MineTro.Utils.Win32.GlobalHook
{
    public static class HookManager
    {
        private static KeyEventHandler _keyUp;
        private static readonly MessageHook _hook = new MessageHook(e => false, e => { var handler = _keyUp; if (handler != null) handler(null, e); });

        public static event KeyEventHandler KeyUp
        {
            add
            {
                _keyUp += value;
                _hook.Install();
            }
            remove
            {
                _keyUp -= value;
                if (_keyUp == null)
                    _hook.Uninstall();
            }
        }
    }
}
