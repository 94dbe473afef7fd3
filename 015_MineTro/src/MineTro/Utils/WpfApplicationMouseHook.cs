/*
 * Relays mouse moves, presses and releases from any WPF element in the application to four static
 * events, in screen coordinates. The first subscription to any event registers one shared class
 * handler for the routed MouseMove, MouseDown and MouseUp events of every UIElement. That handler
 * builds a MouseEventExtArgs from each routed event and invokes whichever delegate fields are set,
 * always with a null sender.
 */
using System;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Input;
using MineTro.Utils.Win32.GlobalHook;
using MouseEventHandler = System.Windows.Forms.MouseEventHandler;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Application = System.Windows.Application;

namespace MineTro.Utils
{
    public static class WpfApplicationMouseHook
    {
        /// <summary>
        /// The add and remove accessors change only this field, so the class handler stays
        /// registered after the last handler is removed.
        /// </summary>
        private static MouseEventHandler mouseMove;
        public static event MouseEventHandler MouseMove
        {
            add
            {
                // Registers the class handlers on first use; later calls return at once because of
                // the registered flag.
                PrepareHook();
                mouseMove += value;

                // prevent garbage collection
                GC.KeepAlive(mouseMove);
            }
            remove
            {
                mouseMove -= value;
            }
        }

        private static MouseEventHandler mouseClick;
        public static event MouseEventHandler MouseClick
        {
            add
            {
                PrepareHook();
                mouseClick += value;
            }
            remove
            {
                mouseClick -= value;
            }
        }

        private static MouseEventHandler mouseDown;
        public static event MouseEventHandler MouseDown
        {
            add
            {
                PrepareHook();
                mouseDown += value;
            }
            remove
            {
                mouseDown -= value;
            }
        }

        private static MouseEventHandler mouseUp;
        public static event MouseEventHandler MouseUp
        {
            add
            {
                PrepareHook();
                mouseUp += value;
            }
            remove
            {
                mouseUp -= value;
            }
        }

        private static void WpfApplicationMouseEventHandler(object sender, RoutedEventArgs e)
        {
            // Class handlers are never unregistered, so this early return keeps routed events
            // cheap once every subscriber has gone.
            if (mouseUp == null && mouseClick == null && mouseDown == null && mouseMove == null)
                return;

            // The same event arguments travel the whole route, so only the first element reports them.
            if (ReferenceEquals(e, lastEventArgs))
                return;
            lastEventArgs = e;

            MouseEventExtArgs args = null;
            MouseButtonEventArgs wpfMouseEventArgs;
            Point pos;
            if (e is MouseButtonEventArgs)
            {
                wpfMouseEventArgs = e as MouseButtonEventArgs;
                pos = GetMousePosition(wpfMouseEventArgs);
                
                // Any changed button other than Left is reported as Right, and the position is cut
                // to whole pixels, so a screen point of 120.7, 45.2 becomes 120, 45.
                args = new MouseEventExtArgs(
                    wpfMouseEventArgs.ChangedButton == MouseButton.Left ? MouseButtons.Left : MouseButtons.Right,
                    wpfMouseEventArgs.ClickCount,
                    (int)pos.X,
                    (int)pos.Y,
                    0);
                // A release raises MouseUp and then MouseClick with the same arguments, so every
                // release counts as a click; a press raises only MouseDown.
                if (wpfMouseEventArgs.ButtonState == MouseButtonState.Released)
                {
                    if (mouseUp != null)
                        mouseUp.Invoke(null, args);
                    if (mouseClick != null)
                        mouseClick.Invoke(null, args);
                }
                else
                    if (mouseDown != null)
                        mouseDown.Invoke(null, args);
            }

            else if (e is MouseEventArgs)
            {
                MouseEventArgs wpfMoveEventArgs = e as MouseEventArgs;
                pos = GetMousePosition(wpfMoveEventArgs);
                
                args = new MouseEventExtArgs(MouseButtons.None, 0,
                    (int)pos.X,
                    (int)pos.Y,
                    0);
                if (mouseMove != null)
                    mouseMove.Invoke(null, args);
            }
        }

        static bool registered = false;

        private static RoutedEventArgs lastEventArgs;

        /// <summary>
        /// Hooks the events at the UIElement class level, so the handler runs for elements on each
        /// event's route without attaching to any window or control.
        /// </summary>
        private static void PrepareHook()
        {
            if (registered) return;

            //mouse routed event hooks handled that will cover any mouse event that can be caught.
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.MouseMoveEvent, new RoutedEventHandler(WpfApplicationMouseEventHandler));
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.MouseDownEvent, new RoutedEventHandler(WpfApplicationMouseEventHandler));
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.MouseUpEvent, new RoutedEventHandler(WpfApplicationMouseEventHandler));

            registered = true;
        }

        /// <summary>
        /// Converts the position relative to the main window into screen coordinates, so
        /// Application.Current and its MainWindow must exist and be shown.
        /// </summary>
        private static Point GetMousePosition(MouseEventArgs e)
        {
            var pos = e.GetPosition(Application.Current.MainWindow);
            return Application.Current.MainWindow.PointToScreen(pos);
        }

    }
}
