/*
 * Debounces work onto the WPF dispatcher: the first call schedules its action, and later calls
 * made while it is pending only push the start time back, with their own actions dropped. The
 * scheduled callback keeps re-posting itself at ContextIdle priority until the minimum wait has
 * passed since the latest call, then runs the action and clears the busy flag. Optional
 * auto-adjust picks the next wait from how long the action took.
 */
using System;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows;

namespace MineTro.Utils
{
    public class DelayExecuteHelper
    {
        private bool _isBusy = false;
        private DateTime _lastActionStarted;
        private int _minimumWaitMiliseconds;
        private bool _isAutoAdjust;

        public DelayExecuteHelper(int minimumWaitMiliseconds, bool isAutoAdjust) : this(minimumWaitMiliseconds)
        {
            _isAutoAdjust = isAutoAdjust;
        }

        Stopwatch elapsedStopWatch = new Stopwatch();

        public DelayExecuteHelper(int minimumWaitMiliseconds)
        {
            _minimumWaitMiliseconds = minimumWaitMiliseconds;
        }

        public void Execute(System.Action action)
        {
            // Stamped before the busy check so that every call, even an ignored one, restarts the
            // quiet period.
            _lastActionStarted = DateTime.Now;
            if (_isBusy)
                return;
            lock (this)
            {
                if (_isBusy)
                    return;
                _isBusy = true;
            }

            InvokeAction(action);
        }

        private void InvokeAction(System.Action action)
        {

            Application.Current.Dispatcher.BeginInvoke(
                new System.Action(delegate
                {
                    TimeSpan ts = DateTime.Now - _lastActionStarted;
                    // Still within the quiet period; posting again waits for the next idle pass
                    // instead of blocking the UI thread.
                    if (ts.TotalMilliseconds < _minimumWaitMiliseconds)
                    {
                        InvokeAction(action);
                    }
                    else
                    {
                        try
                        {
                            elapsedStopWatch.Reset();
                            elapsedStopWatch.Start();
                            action();
                            elapsedStopWatch.Stop();
                            if (_isAutoAdjust)
                            {
                                AdjustMiliseconds();
                            }

                        }
                        finally
                        {
                            // Cleared even when the action throws, so later calls can schedule
                            // again.
                            _isBusy = false;
                        }
                    }
                }),
                DispatcherPriority.ContextIdle);
        }

        private void AdjustMiliseconds()
        {
            // Invokes less than 50 miliseconds will be zero-wait delayed (essentially all executions)
            var miliseconds = elapsedStopWatch.ElapsedMilliseconds;
            // For example, an action that takes 80 ms sets a 500 ms wait before the next run.
            if (miliseconds < 50)
            {
                _minimumWaitMiliseconds = 0;
            }
                // Invokes 50..100 miliseconds will have a 1/2 second delay
            else if (miliseconds < 100)
            {
                _minimumWaitMiliseconds = 500;
            }
            else
            {
                _minimumWaitMiliseconds = 1000;
            }
        }
    }
}
