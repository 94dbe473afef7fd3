/*
 * The one window that shows the embedded files of a topic beside its action item. While
 * IsAutoFading is set it hides as soon as the mouse leaves it; editing a file name turns that off.
 * The file dialogs lower it from topmost while they are open, and it stays shown meanwhile.
 */
using System.Windows;

namespace MineTro.EmbeddedFiles
{
    public class ActionPopup : Window
    {
        public ActionPopup()
        {
            WindowStyle = WindowStyle.ToolWindow;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            Topmost = true;
            IsAutoFading = true;
            MouseLeave += (s, e) => HideIfAutoFading();
        }

        public bool IsAutoFading { get; set; }

        public bool IsTopmost
        {
            get { return Topmost; }
            set { Topmost = value; }
        }

        private void HideIfAutoFading()
        {
            if (IsAutoFading && IsTopmost && IsVisible)
                Hide();
        }
    }
}
