using System;
using System.Threading;

namespace MineTro.Utils.Logging
{
    /// <summary>
    /// One logged message: its severity, the objects logged, and the group it was logged in.
    /// </summary>
    public class LogMessage
    {
        public LogMessage(LogSeverity severity, object[] messages, LogGroup context, string stack)
        {
            Severity = severity;
            Messages = messages ?? new object[0];
            Context = context;
            Stack = stack;
            CreationDate = DateTime.Now;
            ThreadName = Thread.CurrentThread.Name ?? Thread.CurrentThread.ManagedThreadId.ToString();
        }

        public LogSeverity Severity { get; private set; }
        public object[] Messages { get; private set; }
        /// <summary>
        /// The innermost group open when the message was logged, or null.
        /// </summary>
        public LogGroup Context { get; private set; }
        /// <summary>
        /// The categories of all open groups, outermost first.
        /// </summary>
        public string Stack { get; private set; }
        public DateTime CreationDate { get; private set; }
        public string ThreadName { get; private set; }
    }
}
