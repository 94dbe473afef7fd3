/*
 * Builds a readable multi-line text block from a LogMessage: a header of severity, context
 * category, timestamp, thread name and stack, then each message on its own line. Messages that are
 * exceptions go to the static overload, which writes a block for every exception that
 * GetAllExceptions yields. DateTimeFormatString, set beforehand, controls the timestamp layout.
 */
namespace MineTro.Utils.Logging
{
    using System;
    using System.Text;

    /// <summary>
    /// Enables a custom format for LogEntry formatting.
    /// </summary>
    public class LogEntryFormatter
    {
        /// <summary>
        /// Backing field for DateTimeFormatString; while it is null, the timestamp falls back to
        /// DateTime's default general format.
        /// </summary>
        string dateTimeFormatString;

        /// <summary>
        /// Allows custom format for the log header.
        /// </summary>
        public virtual string ToString(LogMessage entry)
        {
            // A null entry yields an empty string rather than throwing.
            if (entry == null)
                return string.Empty;
            var sb = new StringBuilder();

            if (entry != null)
            {
                sb.AppendFormat("===> LOG ENTRY: {0}", entry.Severity);
                sb.AppendLine();
                // The null-conditional leaves the category blank when the entry has no context, so
                // a missing context never throws.
                sb.AppendFormat("Context: {0}", entry.Context?.Category);
                sb.AppendLine();
                sb.AppendFormat("Log Entry Timestamp: {0}", entry.CreationDate.ToString(DateTimeFormatString));
                sb.AppendLine();
                sb.AppendFormat("Thread Name: {0}", entry.ThreadName);
                sb.AppendLine();
                sb.Append("Message: ");
                sb.AppendLine();
                // The stack is written under the Message label, and the extra blank line separates
                // the header from the messages.
                sb.Append(entry.Stack);
                sb.AppendLine();
                sb.AppendLine();

                var messages = entry.Messages;
                for (var x = 0; x < messages.Length; x++)
                {
                    object msg = messages[x];
                    if (msg is Exception)
                    {
                        // Because the argument's static type is Exception, this call binds to the
                        // static overload, so the exception's type, source and stack are expanded
                        // instead of only its default text.
                        sb.Append(ToString(msg as Exception));
                    }
                    else
                    {
                        // Other messages use their own string form; a null message produces an
                        // empty line.
                        sb.AppendFormat("{0}", msg);
                    }
                    sb.AppendLine();
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets or sets the DateTime format.
        /// </summary>
        public string DateTimeFormatString
        {
            get
            {
                return dateTimeFormatString;
            }

            set
            {
                // Formatting the current time with the new pattern checks it: an invalid pattern
                // throws FormatException here, before the field is assigned, so the previous
                // format is kept.
                DateTime.Now.ToString(value);
                dateTimeFormatString = value;
            }
        }

        /// <summary>
        /// Provides string representation of Exception with its decendents.
        /// </summary>
        /// <param name="exc">Exception to convert.</param>
        /// <returns>string representation of exception.</returns>
        public static string ToString(Exception exc)
        {
            var sb = new StringBuilder();

            bool firstException = true;
            // Each exception yielded gets a five-line block with its type, message, source, help
            // link and stack trace.
            foreach (var e in ExceptionHelper.GetAllExceptions(exc))
            {
                // Every block after the first is prefixed with an arrow, marking it as following
                // the one before.
                if (!firstException)
                    sb.Append("→ ");
                sb.AppendFormat("{0}\r\n", e.GetType());
                sb.AppendFormat("Message: {0}\r\n", e.Message);
                sb.AppendFormat("Source: {0}\r\n", e.Source);
                sb.AppendFormat("HelpLink: {0}\r\n", e.HelpLink);
                sb.AppendFormat("StackTrace: {0}\r\n", e.StackTrace);

                firstException = false;
            }
            return sb.ToString();
        }
    }
}
