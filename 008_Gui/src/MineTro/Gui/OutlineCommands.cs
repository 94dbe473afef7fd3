/*
 * Defines fourteen outline-editing commands as shared WPF RoutedCommand instances, all created in
 * the static constructor before any property can be read. A command has no behaviour of its own:
 * invoking it raises routed events from the focused element, and only a CommandBinding registered
 * for that same instance decides whether it can run and what it does.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using MineTro.Data;

namespace MineTro.GUI
{
    public class OutlineCommands
    {
        /// <summary>
        /// The parameterless constructor is used, so no command gets a name, owner type or keyboard
        /// gesture; any shortcut must be attached through an InputBinding.
        /// </summary>
        static OutlineCommands()
        {
            MoveUp = new RoutedCommand();
            MoveDown = new RoutedCommand();
            MoveLeft = new RoutedCommand();
            MoveRight = new RoutedCommand();
            Indent = new RoutedCommand();
            Outdent = new RoutedCommand();
            Group = new RoutedCommand();
            Ungroup = new RoutedCommand();
            Expand = new RoutedCommand();
            Collapse = new RoutedCommand();
            ExpandCompletely = new RoutedCommand();
            CollapseCompletely = new RoutedCommand();
            ExpandAll = new RoutedCommand();
            CollapseAll = new RoutedCommand();
        }

        /// <summary>
        /// Private setters keep each instance fixed, since command bindings match commands by
        /// reference.
        /// </summary>
        public static RoutedCommand MoveUp { get; private set; }
        public static RoutedCommand MoveDown { get; private set; }
        public static RoutedCommand MoveLeft { get; private set; }
        public static RoutedCommand MoveRight { get; private set; }
        public static RoutedCommand Indent { get; private set; }
        public static RoutedCommand Outdent { get; private set; }
        public static RoutedCommand Group { get; private set; }
        public static RoutedCommand Ungroup { get; private set; }
        public static RoutedCommand Expand { get; private set; }
        public static RoutedCommand Collapse { get; private set; }
        public static RoutedCommand ExpandCompletely { get; private set; }
        public static RoutedCommand CollapseCompletely { get; private set; }
        public static RoutedCommand ExpandAll { get; private set; }
        public static RoutedCommand CollapseAll { get; private set; }
    }
}
