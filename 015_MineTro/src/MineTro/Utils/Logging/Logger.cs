using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MineTro.Utils.Logging
{
    /// <summary>
    /// The application's logger: hands each message to its sinks. The shared logger writes to
    /// the file at <see cref="LogFilePath"/>.
    /// </summary>
    public class Logger : ILogger
    {
        private static Logger _shared;
        private static readonly object _sharedLock = new object();

        [ThreadStatic]
        private static Stack<LogGroup> _groups;

        private readonly List<LogSink> _sinks = new List<LogSink>();

        public static Logger Shared
        {
            get
            {
                lock (_sharedLock)
                {
                    if (_shared == null)
                    {
                        _shared = new Logger();
                        // Shared for reading and writing, so that a second instance of the program
                        // and a copy of the log for a report can open the file too.
                        var stream = new FileStream(LogFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                        _shared.Sinks.Add(new FileSink(new StreamWriter(stream)));
                    }
                    return _shared;
                }
            }
        }

        public static string LogFilePath
        {
            get { return Path.Combine(Path.GetTempPath(), "minetro.log"); }
        }

        public IList<LogSink> Sinks
        {
            get { return _sinks; }
        }

        private static Stack<LogGroup> Groups
        {
            get { return _groups ?? (_groups = new Stack<LogGroup>()); }
        }

        public void Log(LogSeverity severity, params object[] messages)
        {
            var groups = Groups;
            var stack = string.Join(" > ", groups.Reverse().Select(g => Convert.ToString(g.Category)).ToArray());
            var message = new LogMessage(severity, messages, groups.Count > 0 ? groups.Peek() : null, stack);
            lock (_sinks)
            {
                foreach (var sink in _sinks)
                {
                    if (severity >= sink.SeverityTreshHold)
                        sink.Write(message);
                }
            }
        }

        public LogGroup BeginGroup(object category)
        {
            var group = new LogGroup(this, category);
            Groups.Push(group);
            return group;
        }

        public LogGroup BeginGroup()
        {
            return BeginGroup(null);
        }

        public void EndGroup()
        {
            if (Groups.Count > 0)
                Groups.Pop();
        }

        public void Flush()
        {
            lock (_sinks)
            {
                foreach (var sink in _sinks)
                    sink.Flush();
            }
        }
    }
}
