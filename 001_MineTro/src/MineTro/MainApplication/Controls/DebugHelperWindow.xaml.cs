/*
 * A diagnostics window whose bindings read its own properties. A per-frame counter fed by the
 * rendering event is copied into FramesPerSeconds and reset once a second by a dispatcher timer.
 * The Collect button forces a full garbage collection and then trims the process working set.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
using MineTro.Utils;
using MineTro.Utils.Logging;

namespace MineTro.MainApplication.Controls
{
    public partial class DebugHelperWindow
    {
        public static readonly DependencyProperty FramesPerSecondsProperty =
            DependencyProperty.Register("FramesPerSeconds", typeof(int),
            typeof(DebugHelperWindow),
                new UIPropertyMetadata(0)
                );

        public static readonly DependencyProperty UndoManagerProperty =
            DependencyProperty.Register("UndoManager",
            typeof(UndoManager),
            typeof(DebugHelperWindow),
                new UIPropertyMetadata(null)
                );

        public DebugHelperWindow()
        {
            InitializeComponent();
            DataContext = this;
            // Both lambdas share this counter, and both run on this window's dispatcher thread, so
            // the increment and the reset need no locking.
            var frameCount = 0;

            EventHandler onRendering =
                (e, x) => frameCount++;
            CompositionTarget.Rendering += onRendering;

            var timer = new DispatcherTimer(
                TimeSpan.FromSeconds(1),
                DispatcherPriority.Normal,
                (e,x) =>
                {
                    // This is the number of frames rendered since the last tick, so with a
                    // one-second interval it is the frame rate: 58 renders give 58.
                    FramesPerSeconds = frameCount;
                    frameCount = 0;
                },
                Dispatcher);

            timer.Start();

            Closed += (e, x) =>
            {
                CompositionTarget.Rendering -= onRendering;
                timer.Stop();
            };
        }

        public int FramesPerSeconds
        {
            set { SetValue(FramesPerSecondsProperty, value); }
            get { return (int)GetValue(FramesPerSecondsProperty); }
        }

        public UndoManager UndoManager
        {
            set { SetValue(UndoManagerProperty, value); }
            get { return (UndoManager)GetValue(UndoManagerProperty); }
        }

        void collect(object sender, RoutedEventArgs e)
        {
            ReleaseUnusedMemory();
        }

        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern int SetProcessWorkingSetSize(
            IntPtr process, IntPtr minSize, IntPtr maxSize);

        public static void ReleaseUnusedMemory()
        {
            GC.Collect();
            // Waiting lets finalizers run, so the memory they release is freed before the working
            // set is trimmed.
            GC.WaitForPendingFinalizers();
            // Passing -1 for both sizes asks Windows to remove as many pages as possible from the
            // working set. The return value is ignored.
            SetProcessWorkingSetSize(
                Process.GetCurrentProcess().Handle, new IntPtr(-1), new IntPtr(-1));

        }
    }
}
