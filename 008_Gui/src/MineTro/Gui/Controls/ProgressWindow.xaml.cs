using System;
using System.Windows;
using System.Threading;
using System.Windows.Threading;
using MineTro.Wpf;

namespace MineTro.Gui.Controls
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        private static ProgressWindow progressWindow = null;

        string promptText;
        IProgressProvider progressProvider;

        public ProgressWindow()
        {
            InitializeComponent();
            progressWindow = this;
        }

        public static void ShowProgressInThread(IProgressProvider provider, string promptText)
        {

            Point parentWindowCenter = new Point(Application.Current.MainWindow.ActualWidth / 2, Application.Current.MainWindow.ActualHeight / 2);
            parentWindowCenter = Application.Current.MainWindow.PointToScreen(parentWindowCenter);
            parentWindowCenter.X = parentWindowCenter.X / DpiHelper.SystemDpiX * 96;
            parentWindowCenter.Y = parentWindowCenter.Y / DpiHelper.SystemDpiX * 96;

            Thread progressThread = new Thread(delegate()
                {
                    ProgressWindow pw = new ProgressWindow();
                    pw.Left = parentWindowCenter.X - pw.Width / 2;
                    pw.Top = parentWindowCenter.Y - pw.Height / 2;
                    pw.promptText = promptText;
                    pw.SetProgressProvider(provider);
                    pw.ShowDialog();
                });
            progressThread.SetApartmentState(ApartmentState.STA);
            progressThread.Start();
        }

        public static void CloseCurrentProgress()
        {
            if (progressWindow != null)
            {
                progressWindow.StopProgress();
            }
        }

        void StopProgress()
        {
            if (!this.Dispatcher.CheckAccess())
                this.Dispatcher.BeginInvoke(new Action(EndProgress));
            else
                EndProgress();
        }

        private void SetProgressProvider(IProgressProvider provider)
        {
            progressProvider = provider;
            progressProvider.ProgressChanged += new EventHandler<ProgressEventArg>(progressProvider_ProgressChanged);
        }

        void progressProvider_ProgressChanged(object sender, ProgressEventArg e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SetProgress(e.ProgressMax, e.ProgressValue, e.IsFinished);
                }));
            }
            else
                SetProgress(e.ProgressMax, e.ProgressValue, e.IsFinished);
        }

        private void SetProgress(int max, int value, bool finished)
        {
            progressBar.Maximum = max;
            progressBar.Value = value;
            progressPrompt.Text = string.Format(ResourceStrings.GetDecodedString(24714), promptText, value, max);
            if (finished)
            {
                StopProgress();
            }
        }

        void EndProgress()
        {
            progressProvider.ProgressChanged -= new EventHandler<ProgressEventArg>(progressProvider_ProgressChanged);
            progressProvider = null;
            Close();

            if (progressWindow == this)
                progressWindow = null;
        }
    }

    public class ProgressEventArg : EventArgs
    {
        private int progressMax;
        private int progressValue;
        private bool isFinished;

        public int ProgressMax
        {
            get { return progressMax; }
            set { progressMax = value; }
        }

        public int ProgressValue
        {
            get { return progressValue; }
            set { progressValue = value; }
        }

        public bool IsFinished
        {
            get { return isFinished; }
            set { isFinished = value; }
        }
    }
}
