/*
 * Merges repeated requests into one run on the application's dispatcher. ExecuteTask stores the
 * newest action, and only when nothing is pending does it queue the run at once or start a
 * one-shot timer whose tick queues it. ResetWaitTimer delays a pending timed run.
 */
using System;
using System.Windows.Threading;

namespace MineTro.Utils
{
    /// Encapsulate tasks that need to be performed at some wait because of UI restrictions(throttle)
    public class DispatcherTask
    {
        /// <summary>
        /// True from the first ExecuteTask call until the queued run starts; while it is true,
        /// later calls only replace the stored action.
        /// </summary>
        bool _isTaskArrangedProperty;

        System.Action _taskProperty;
        DispatcherPriority _dispatcherPriorityProperty;
        double _waitTimeProperty;

        /// <summary>
        /// Set only while a timed run is pending; null for a zero wait time or once the run has
        /// started.
        /// </summary>
        DispatcherTimer _dispatcherTimer;

        /// <summary>
        /// Constructor of DispatcherTask
        /// </summary>
        /// <param name="priority">Dispatcher priority(DispatcherPriority)</param>
        /// <param name="waitTime">Wait time to execute Task(ms) (0 if execute immediately)</param>
        public DispatcherTask (DispatcherPriority priority, double waitTime)
        {
            _dispatcherPriorityProperty = priority;
            _waitTimeProperty = waitTime;
        }

        /// <summary>
        /// Gets the flag indicates whether the task is arranged and not executed
        /// If true, should not arrange new one.
        /// </summary>
        public bool IsTaskArranged {
            get {
                return _isTaskArrangedProperty;
            }
        }

        /// <summary>
        /// Execute task, this method checks if task is arranged and if so, only replaces the task to run.
        /// Task executed with given priority after _waitTime time(ms).
        /// </summary>
        /// <param name="task">Task to execute</param>
        public void ExecuteTask (System.Action task)
        {
            // Stored before the pending check so the newest action wins: with a 200 ms wait, A at
            // 0 ms and B at 50 ms run only B, at about 200 ms.
            _taskProperty = task;
            if (_isTaskArrangedProperty) {
                return;
            }
            _isTaskArrangedProperty = true;

            if (_waitTimeProperty == 0) {
                System.Windows.Application.Current.Dispatcher.BeginInvoke((System.Action) delegate { ApplyTaskBehaviour(); }, _dispatcherPriorityProperty);
            } else {
                _dispatcherTimer = new DispatcherTimer();
                _dispatcherTimer.Interval = TimeSpan.FromMilliseconds(_waitTimeProperty);

                _dispatcherTimer.Tick += new EventHandler(_dispatcherTimer_Tick);
                _dispatcherTimer.Start();
            }
        }

        void _dispatcherTimer_Tick (object sender, EventArgs e)
        {
            // Stopping makes the timer fire once; the action is then queued at the configured
            // priority rather than run inside the tick.
            _dispatcherTimer.Stop();
            System.Windows.Application.Current.Dispatcher.BeginInvoke((System.Action) delegate { ApplyTaskBehaviour(); }, _dispatcherPriorityProperty);
        }

        void ApplyTaskBehaviour ()
        {
            if (_dispatcherTimer != null) {
                _dispatcherTimer.Stop();
                _dispatcherTimer = null;
            }
            // Cleared before the action runs so the action can call ExecuteTask to arrange a
            // follow-up.
            _isTaskArrangedProperty = false;
            _taskProperty();
        }

        /// <summary>
        /// Reset wait timer when an event is raised soon and another event is expected to follow.
        /// Restarts Task execute timer.
        /// </summary>
        public void ResetWaitTimer ()
        {
            // There is nothing to restart for a zero wait time or when no timed run is pending.
            if (_dispatcherTimer == null) {
                return;
            }
            // Restarts the full countdown: in the earlier example, a reset at 150 ms moves the run
            // to about 350 ms.
            _dispatcherTimer.Stop();
            _dispatcherTimer.Start();
        }
    }
}
