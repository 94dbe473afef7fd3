using System.Windows.Input;

namespace MineTro.Gui
{
    /// <summary>
    /// The texts under which the slide list shows the presentation commands in its menus.
    /// </summary>
    public static class PresentationApplicationCommands
    {
        public static readonly RoutedUICommand RemoveSelectedSlide = new RoutedUICommand("Remove Slide", "RemoveSelectedSlide", typeof(PresentationApplicationCommands));

        public static readonly RoutedUICommand EditSelectedSlide = new RoutedUICommand("Edit Slide", "EditSelectedSlide", typeof(PresentationApplicationCommands));

        public static readonly RoutedUICommand MoveSlideToTop = new RoutedUICommand("Move Slide to Top", "MoveSlideToTop", typeof(PresentationApplicationCommands));

        public static readonly RoutedUICommand MoveSlideToBottom = new RoutedUICommand("Move Slide to Bottom", "MoveSlideToBottom", typeof(PresentationApplicationCommands));

        public static readonly RoutedUICommand PresentationSetting = new RoutedUICommand("Presentation Settings", "PresentationSetting", typeof(PresentationApplicationCommands));

        public static readonly RoutedUICommand StartPresentation = new RoutedUICommand("Start Presentation", "StartPresentation", typeof(PresentationApplicationCommands));
    }
}
