// Stand-in for DevComponents.WpfRibbon (not served by any registry): gives ribbon buttons the
// header of a routed UI command that does not describe itself for the ribbon.
using System.Windows.Input;
using System.Windows.Media;

namespace DevComponents.WpfRibbon
{
    public static class RibbonCommandManager
    {
        /// <summary>
        /// The text of a <see cref="RoutedUICommand"/> as header, without images; null for other
        /// commands.
        /// </summary>
        public static IButtonDropDownCommandExtender GetExender(ICommand command)
        {
            var uiCommand = command as RoutedUICommand;
            return uiCommand == null ? null : new TextExtender(uiCommand.Text);
        }

        private sealed class TextExtender : IButtonDropDownCommandExtender
        {
            public TextExtender(string text)
            {
                Header = text;
            }

            public object Header { get; private set; }

            public ImageSource ImageSource
            {
                get { return null; }
            }

            public ImageSource ImageSmallSource
            {
                get { return null; }
            }
        }
    }
}
