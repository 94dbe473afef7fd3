/*
 * Two shared routed commands that UI elements can raise and bind handlers to: one for opening a
 * template and one for opening a gallery document.
 */
using System.Windows;
using System.Windows.Input;

namespace MineTro.MainApplication
{
	public static class NMApplicationCommands
	{
        public static RoutedCommand OpenTemplateCommand =
            new RoutedCommand();

        public static RoutedCommand OpenGalleryDocument =
            new RoutedCommand();
	}
}
