using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace MineTro.Wpf.ProgressBar
{
    /// <summary>
    /// A small modal window that shows a message and a running progress bar while a piece of work
    /// runs on a background thread, and closes itself when the work ends.
    /// </summary>
    public class ProgressWindow : Window
    {
        private readonly TextBlock messageText = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };

        public ProgressWindow()
        {
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(messageText);
            panel.Children.Add(new System.Windows.Controls.ProgressBar { IsIndeterminate = true, Height = 16 });
            Content = panel;
            Width = 320;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// The exception the work ended with, or null.
        /// </summary>
        public Exception ExceptionHappend { get; private set; }

        /// <summary>
        /// Shows the message until the work is done. Returns true when the work ran to its end;
        /// false when it threw (see <see cref="ExceptionHappend"/>) or the window was closed first.
        /// </summary>
        public bool ShowProgress(string message, Action work)
        {
            messageText.Text = message;
            Title = message;
            bool completed = false;
            var worker = new Thread(() =>
            {
                try
                {
                    work();
                    completed = true;
                }
                catch (Exception ex)
                {
                    ExceptionHappend = ex;
                }
                Dispatcher.BeginInvoke(new Action(Close));
            });
            worker.IsBackground = true;
            worker.Start();
            ShowDialog();
            return completed;
        }
    }
}
