using System.Windows;

namespace MineTro.Gui.Controls
{
    /// <summary>
    /// Asks the user before a link or an attached file is opened outside the program.
    /// </summary>
    public static class OpenLinkWarningMessage
    {
        /// <summary>
        /// True when the user agrees to open <paramref name="link"/>.
        /// </summary>
        public static bool QueryOpenLink(string link)
        {
            string text = string.Format("Opening \"{0}\" may start another program. Do you want to open it?".Localize(), link);
            return MessageBox.Show(text, "Open Link".Localize(), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }
    }
}
