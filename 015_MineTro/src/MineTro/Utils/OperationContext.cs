using System;

namespace MineTro.Utils
{
    /// <summary>
    /// The cancellable operation that runs on the current thread: while a context is open, code
    /// deep in the operation asks <see cref="IsCancelled"/> whether to stop. Disposing the context
    /// brings back the one that was open before it.
    /// </summary>
    public sealed class OperationContext : IDisposable
    {
        [ThreadStatic]
        private static OperationContext _current;

        private readonly Func<bool> _isCancelled;
        private readonly OperationContext _previous;

        public OperationContext(Func<bool> isCancelled)
        {
            _isCancelled = isCancelled;
            _previous = _current;
            _current = this;
        }

        /// <summary>
        /// Whether the operation open on this thread was cancelled; false where none is open.
        /// </summary>
        public static bool IsCancelled
        {
            get { return _current != null && _current._isCancelled(); }
        }

        public void Dispose()
        {
            if (_current == this)
                _current = _previous;
        }
    }
}
