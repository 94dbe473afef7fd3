using System;
using System.Text;

namespace MineTro.Utils
    {
    /// <summary>
    /// Provides information about, and means to manipulate, the current environment and platform. This class cannot be inherited.
    /// </summary>
    public sealed class Environment
        {
        /// <summary>
        /// Gets the current stack trace information.
        /// </summary>
        /// <param name="count">The count</param>
        /// <returns>A string containing stack trace information. This value can be <see cref="F:System.String.Empty" />.</returns>
        public static String StackTrace(Int32 count)
            {
            return StackTrace(1, count);
            }

        /// <summary>
        /// Gets the current stack trace information.
        /// </summary>
        /// <param name="start">The start</param>
        /// <param name="count">The count</param>
        /// <returns>A string containing stack trace information. This value can be <see cref="F:System.String.Empty" />.</returns>
        public static String StackTrace(Int32 start, Int32 count)
            {
            if (start < 0)
                throw new ArgumentNullException("start", "Must specify a positive value, greater than " + start + ".");

            string[] temp = System.Environment.StackTrace.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            var builder = new StringBuilder();

            for (int i = 0; i < count && i + 3 + start < temp.Length; i++)
                {
                if (i > 0) builder.AppendLine();
                builder.Append(temp[i + 3 + start]);
                }

            return builder.ToString();
            }
        }
    }
