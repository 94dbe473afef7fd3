/*
 * Provides two singleton colour pickers that share the ColorEventArgs payload. The magnifier tool
 * builds a fresh MagnifyGlassColorGrabber on each StartGrabbing, subscribes to its three events
 * and raises them again with itself as sender. The system-cursor tool starts a global mouse and
 * keyboard hook and shows a TransparentForm with a cross cursor over the whole desktop. Mouse
 * movement raises HotSpotColorChanged only when the sampled colour changes, a left click raises
 * ColorSelected and tears both down, and Escape cancels. In both tools StartGrabbing must run
 * before CancelGrabbing, because the window that CancelGrabbing closes is only created there.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace MineTro.Utils.Win32
{
    /// <summary>
    /// Class hierarchy that has its own event system for passing the selected Color around
    /// </summary>
    public class ColorGrabberToolMagnifyGlass : IDisposable
    {
        #region Private members

        /// <summary>
        /// Current magnifier window; null until the first StartGrabbing, and replaced on every
        /// later one.
        /// </summary>
        private MagnifyGlassColorGrabber magnifyGlass = null;

        #endregion Private members

        /// <summary>
        /// Private, so callers reach the tool only through Instance.
        /// </summary>
        private ColorGrabberToolMagnifyGlass()
        {
        }

        #region Singleton

        /// <summary>
        /// Singleton implementation for the tool
        /// </summary>
        public static ColorGrabberToolMagnifyGlass Instance
        {
            // Creating and keeping the single instance is left to Singleton<T>.
            get { return Singleton<ColorGrabberToolMagnifyGlass>.Instance; }
        }
        #endregion Singleton

        #region Interface implementation

        /// <summary>
        /// Create new magnifying glass, clean up old one
        /// </summary>
        /// <remarks>
        /// Always create new magnifying glass to ensure the window is closed
        /// </remarks>
        private void CreateMagnifyingGlass()
        {
            // An earlier window may still be open, or may already be disposed because it was
            // closed; only a live one is disposed, so an old window doesn't stay on screen next to
            // the new one.
            if (magnifyGlass != null)
            {
                if (magnifyGlass.IsDisposed == false)
                {
                    magnifyGlass.Dispose();
                }
            }
            magnifyGlass = new MagnifyGlassColorGrabber();
            // The handlers are attached to each new window, while the tool's own subscribers stay
            // attached across runs because they belong to this singleton, not to the window.
            magnifyGlass.ColorSelected += new EventHandler<ColorEventArgs>(magnifyGlass_ColorSelected);
            magnifyGlass.HotSpotColorChanged += new EventHandler<ColorEventArgs>(magnifyGlass_HotSpotColorChanged);
            magnifyGlass.OperationCanceled += new EventHandler(magnifyGlass_OperationCanceled);
        }

        /// <summary>
        /// These three handlers only raise the window's events again, with this tool as sender and,
        /// for colours, a fresh ColorEventArgs.
        /// </summary>
        void magnifyGlass_OperationCanceled(object sender, EventArgs e)
        {
            OnOperationCanceled();
        }
        void magnifyGlass_HotSpotColorChanged(object sender, ColorEventArgs e)
        {
            OnHotSpotColorChanged(e.Color);
        }
        void magnifyGlass_ColorSelected(object sender, ColorEventArgs e)
        {
            OnColorSelected(e.Color);
        }



        /// <summary>
        /// Passing owner to Show makes the magnifier an owned form of that control's window, so it
        /// stays above that window.
        /// </summary>
        public void StartGrabbing(Control owner)
        {
            CreateMagnifyingGlass();
            magnifyGlass.Show(owner);
        }

        /// <summary>
        /// Cancel if the operation is active
        /// </summary>
        public void CancelGrabbing()
        {
            CancelMagnifyGlass();
        }

        /// <summary>
        /// Close the magnifying glass
        /// </summary>
        private void CancelMagnifyGlass()
        {
            // Throws NullReferenceException if StartGrabbing has never run, because magnifyGlass
            // is only assigned there; closing a form shown with Show also disposes it.
            magnifyGlass.Close();
        }

        #endregion Interface implementation

        #region Event Handling
        /// <summary>
        /// Multicast event for user finished selecting the color
        /// </summary>
        public event EventHandler<ColorEventArgs> ColorSelected;
        private void OnColorSelected(Color c)
        {
            // The null check skips raising the event when nobody has subscribed; the two raisers
            // below use the same pattern.
            if (ColorSelected != null)
            {
                ColorSelected(this, new ColorEventArgs(c));
            }
        }

        /// <summary>
        /// Multicast event when selection changes
        /// </summary>
        public event EventHandler<ColorEventArgs> HotSpotColorChanged;
        private void OnHotSpotColorChanged(Color c)
        {
            if (HotSpotColorChanged != null)
            {
                HotSpotColorChanged(this, new ColorEventArgs(c));
            }
        }

        /// <summary>
        /// Multicats event when user cancels the operation
        /// </summary>
        public event EventHandler OperationCanceled;
        private void OnOperationCanceled()
        {
            if (OperationCanceled != null)
            {
                OperationCanceled(this, EventArgs.Empty);
            }
        }
        #endregion Event Handling

        #region IDisposable implemenation

        public void Dispose()
        {
            // The loop ends as soon as the window reports IsDisposed, so calling Dispose on the
            // tool after the window has closed does nothing more.
            while (magnifyGlass != null)
            {
                if (magnifyGlass.IsDisposed)
                {
                    break;
                }
                magnifyGlass.Dispose();
            }
        }
        #endregion IDisposable implementation


    }

    /// <summary>
    /// Tool that relies on Win32 API hooking. Hooks can be mouse clicks, or
    /// any keyboard event.
    /// </summary>
    public class ColorGrabberToolSystemCursor : IDisposable
    {
        #region Private members
        /// <summary>
        /// Colour from the previous mouse event, used to raise HotSpotColorChanged only on a
        /// change; it starts as Color.Empty and is kept across runs because the tool is a
        /// singleton.
        /// </summary>
        private Color lastColor;
        private MouseKeyboardHook hook;
        private Windows.Forms.TransparentForm transparentForm;
        #endregion Private members

        private ColorGrabberToolSystemCursor()
        {
            // The hook and its handlers are set up once here; StartGrabbing and CancelGrabbing
            // only start and stop this same hook.
            hook = new MouseKeyboardHook(false, false);
            hook.OnMouseActivity += new MouseEventHandler(hook_OnMouseActivity);
            hook.KeyUp += new KeyEventHandler(hook_KeyUp);
            hook.SupressMouseClicks = true;
        }

        #region Singleton

        /// <summary>
        /// Singleton implementation for the tool
        /// </summary>
        public static ColorGrabberToolSystemCursor Instance
        {
            get { return Singleton<ColorGrabberToolSystemCursor>.Instance; }
        }
        #endregion Singleton

        #region Keyboard / Mouse hook

        /// <summary>
        /// Called on any key up event (when keyboard hook is enabled)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hook_KeyUp(Object sender, KeyEventArgs e)
        {
            if (e.KeyData == System.Windows.Forms.Keys.Escape)
            {
                CancelGrabbing();
            }
            // SuppressKeyPress is set for every released key while the hook runs, not only for
            // Escape.
            e.SuppressKeyPress = true;
        }

        /// <summary>
        /// Called on mouse events (when mouse event are enabled)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hook_OnMouseActivity(Object sender, MouseEventArgs e)
        {
            // The colour is sampled at the screen point the hook reports for every mouse event,
            // including the click itself.
            Color c = ColorGrabber.GetColorFromMousePosition(e.Location);
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Handlers run before the hook is stopped and the window closed; the return skips
                // the change check and leaves lastColor unchanged.
                OnColorSelected(c);
                CancelMagnifyGlass();
                return;
            }
            // Example: moving over three red pixels and then onto a blue one raises the event once
            // for red, because red differs from the starting Color.Empty, and once for blue; on a
            // second run that starts over red, the red event is not raised again.
            if (lastColor != c)
            {
                OnHotSpotColorChanged(c);
            }
            lastColor = c;
        }
        #endregion Keyboard / Mouse hook

        #region Interface implementation
        public void CancelGrabbing()
        {
            CancelMagnifyGlass();
        }
        public void StartGrabbing()
        {
            // The hook starts before the window is shown, and CancelMagnifyGlass undoes both
            // together.
            hook.Start();
            ShowTransparentWindow();
        }


        #region Helper for the transparent window
        private void ShowTransparentWindow()
        {
            // The while with an immediate break acts as an if: any earlier window is disposed
            // before a new one replaces it.
            while (transparentForm != null)
            {
                transparentForm.Dispose();
                break;
            }
            transparentForm = new Windows.Forms.TransparentForm();
            // The virtual screen spans all monitors, and its origin is negative when a monitor
            // sits left of or above the primary one, so the form covers the whole desktop.
            transparentForm.Location = SystemInformation.VirtualScreen.Location;
            transparentForm.Size = SystemInformation.VirtualScreen.Size;
            transparentForm.Cursor = Cursors.Cross;

            transparentForm.ShowInTaskbar = false;

            transparentForm.Show();
        }
        private void HotSpotTransparentWindow(Point p)
        {
            // Gives the same colour as a left click in the hook handler, but here the window is
            // closed before ColorSelected is raised.
            Color c = ColorGrabber.GetColorFromMousePosition(p);
            CancelMagnifyGlass();
            OnColorSelected(c);
        }
        private void CancelMagnifyGlass()
        {
            // StartGrabbing must have run first, because transparentForm is only assigned there.
            hook.Stop();
            transparentForm.Close();
        }
        #endregion Helper for the transparent window
        #endregion Interface implementation

        #region Event Handling
        public event EventHandler<ColorEventArgs> ColorSelected;
        private void OnColorSelected(Color c)
        {
            if (ColorSelected != null)
            {
                // An exception from a handler is swallowed here, so it never leaves through the
                // hook callback; by normal delegate rules, subscribers after the one that threw
                // are not called.
                try
                {
                    ColorSelected(this, new ColorEventArgs(c));
                }
                catch { }
            }
        }

        public event EventHandler<ColorEventArgs> HotSpotColorChanged;
        private void OnHotSpotColorChanged(Color c)
        {
            if (HotSpotColorChanged != null)
            {
                try
                {
                    HotSpotColorChanged(this, new ColorEventArgs(c));
                }
                catch { }
            }
        }
        #endregion Event Handling

        #region IDisposable implementation
        /// <summary>
        /// Explicit implementation, so Dispose can be reached only through an IDisposable
        /// reference; it stops the hook and disposes the window but leaves the handlers attached.
        /// </summary>
        void IDisposable.Dispose()
        {
            while (hook != null)
            {
                hook.Stop();
                break;
            }
            while (transparentForm != null)
            {
                transparentForm.Dispose();
                break;
            }

        }
        #endregion IDisposable implementation
    }

    public class ColorEventArgs : EventArgs
    {
        private Color color;
        public ColorEventArgs(Color color)
        {
            this.color = color;
        }

        /// <summary>
        /// Settable, so a handler can change the colour that later handlers of the same event see;
        /// the magnifier tool hands a fresh instance to its own subscribers each time.
        /// </summary>
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }
    }
}
