/*
 * Shows a modal progress window whose status text and progress bar are bound to the window itself.
 * It exposes its cancel button and progress bar so the caller can drive them. Once the native
 * window exists, it grays the Close item in the system menu, which also disables the title-bar
 * close button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for ProgressBarWindow.xaml
    /// </summary>
    public partial class ProgressBarWindow : Window
    {
        public static readonly DependencyProperty StatusTextProperty =
            DependencyProperty.Register("StatusText", typeof(string), 
                typeof(ProgressBarWindow), new UIPropertyMetadata(null));

        public ProgressBarWindow()
        {
            InitializeComponent();
            // The native handle exists only after SourceInitialized. Disabling the Close item any
            // earlier would have no window to act on.
            SourceInitialized += (sender, e) =>
                { DisableCloseButton(new WindowInteropHelper(
                      ((Window) sender)).Handle); };
            // The window is its own binding source, so StatusText and the named parts bind without
            // an explicit source.
            DataContext = this;
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, int revert);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        private const uint SC_CLOSE = 0xF060;
        private const uint MF_GRAYED = 0x00000001;
        private const uint MF_ENABLED = 0x00000000;

        private void DisableCloseButton(IntPtr hwnd)
        {
            // Grays SC_CLOSE in the window's system menu. A nonzero revert argument would instead
            // reset the menu, so 0 is needed here.
            EnableMenuItem(GetSystemMenu(hwnd, 0), SC_CLOSE, MF_GRAYED);
        }

        public Button CancelButton
        {
            get { return cancelButton; } 
        }

        public System.Windows.Controls.ProgressBar ProgressBar
        {
            get { return progressBar; }
        }

        public string StatusText
        {
            get { return (string)GetValue(StatusTextProperty); }
            set { SetValue(StatusTextProperty, value); }
        
        }
    }
}
