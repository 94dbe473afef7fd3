/*
 * Base for a cancellable job. Subclasses report progress through the OnStatusChanged overloads and
 * errors through OnErrorChanged. Callers stop the job with Cancel, which only sets IsCancelled, so
 * the running work has to check that flag itself to stop. CanCancel and IsCancelled raise their
 * change events only when the value actually changes.
 */
using System;
using MineTro.Utils;

namespace MineTro.Connect
{
    public abstract class WorkerBase
    {
        bool _canCancel;
        /// <summary>
        /// Specifies whether this instance can be cancelled
        /// </summary>
        /// <remarks>
        /// Before cancelling this class, always ensure that CanCancel is
        /// true, to ensure that cancelling is possible
        /// </remarks>
        public virtual bool CanCancel
        {
            get { return _canCancel; }
            set
            {
                // Setting the same value again raises no CanCancelChanged event.
                if (_canCancel == value)
                    return;

                _canCancel = value;

                OnCanCancelChanged(new EventArgs());
            }
        }

        public event EventHandler CanCancelChanged;

        protected virtual void OnCanCancelChanged(EventArgs e)
        {
            var handler = CanCancelChanged;

            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// The field is volatile so that a cancellation set on one thread is seen by work polling
        /// IsCancelled on another.
        /// </summary>
        volatile bool _isCancelled;
        public bool IsCancelled
        {
            get { return _isCancelled; }
            protected set
            {
                // Setting the flag to its current value raises no event, so calling Cancel twice
                // notifies only once.
                if (object.Equals(_isCancelled, value))
                    return;

                _isCancelled = value;

                OnIsCancelledChanged();
            }
        }
        public event EventHandler IsCancelledChanged;

        protected virtual void OnIsCancelledChanged()
        {
            var cancelledChanged = IsCancelledChanged;

            if (cancelledChanged != null)
                cancelledChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Throws NotSupportedException while CanCancel is false; otherwise it marks the job
        /// cancelled and raises IsCancelledChanged.
        /// </summary>
        public virtual void Cancel()
        {
            if (!CanCancel)
                throw new NotSupportedException();
            this.IsCancelled = true;
        }

        #region Changes

        public class StatusEventArgs : EventArgs
        {
            public StatusEventArgs(bool isProgressKnown, double percentageComplete, string message, object userState)
            {
                this.IsProgressKnown = isProgressKnown;
                this.PercentageComplete = percentageComplete;
                this.Message = message;
                this.UserState = userState;
            }

            public bool IsProgressKnown { get; private set; }
            public double PercentageComplete { get; private set; }
            public string Message { get; private set; }
            public object UserState { get; private set; }
        }

        /// <summary>
        /// Null until the first status is raised. The overloads that take only a message or only a
        /// progress flag read this field, so one full OnStatusChanged call must come first or they
        /// throw.
        /// </summary>
        StatusEventArgs lastStatusArgs;

        public event EventHandler<StatusEventArgs> StatusChanged;

        public event EventHandler<GenericEventArgs<string>> ErrorText;

        protected virtual void OnErrorChanged(string text)
        {
            var errorHandler = ErrorText;
            if (errorHandler != null)
                errorHandler(this, new GenericEventArgs<string>(text));
        }

        protected void OnStatusChanged(bool isProgressKnown)
        {
            // Progress, message and user state are carried over from the last status; only the
            // known-progress flag changes.
            OnStatusChanged(isProgressKnown, lastStatusArgs.PercentageComplete, lastStatusArgs.Message, lastStatusArgs.UserState);
        }

        protected void OnStatusChanged(string message)
        {
            // Only the message changes; the other values repeat the last status.
            OnStatusChanged(lastStatusArgs.IsProgressKnown, lastStatusArgs.PercentageComplete, message, lastStatusArgs.UserState);
        }

        protected void OnStatusChanged(bool isProgressKnown, double percentageComplete, string message, object userState)
        {
            OnStatusChanged(new StatusEventArgs(isProgressKnown, percentageComplete, message, userState));
        }

        protected virtual void OnStatusChanged(StatusEventArgs e)
        {
            var statusChanged = StatusChanged;

            if (statusChanged != null)
                statusChanged(this, e);

            // The arguments are stored after the handlers run, and even when no handler is
            // attached. If a handler throws, the previous status stays in place.
            lastStatusArgs = e;
        }

        #endregion
    }
}
