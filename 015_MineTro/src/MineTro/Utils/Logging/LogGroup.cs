using System;

namespace MineTro.Utils.Logging
{
    /// <summary>
    /// A group of log messages under one category, opened by <see cref="ILogger.BeginGroup(object)"/>;
    /// disposing it ends the group.
    /// </summary>
    public class LogGroup : IDisposable
    {
        private readonly ILogger _logger;
        private bool _ended;

        public LogGroup(ILogger logger, object category)
        {
            _logger = logger;
            Category = category;
        }

        public object Category { get; private set; }

        public void Dispose()
        {
            if (_ended)
                return;
            _ended = true;
            _logger.EndGroup();
        }
    }
}
