/*
 * Holds two routed commands, OK and Cancel, created once in the static constructor and shared by
 * every user. The setters are private, so command bindings always see the same two instances.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MineTro.Connect
{
    /// <summary>
    /// Define commands for the DialogBox class
    /// </summary>
    public static class DialogCommands
    {
        private static RoutedCommand _ok;
        private static RoutedCommand _cancel;

        static DialogCommands()
        {
            OK = new RoutedCommand();
            Cancel = new RoutedCommand();
        }

        public static RoutedCommand OK
        {
            get { return _ok; }
            private set { _ok = value; }
        }

        public static RoutedCommand Cancel
        {
            get { return _cancel; }
            private set { _cancel = value; }
        }
    }
}
