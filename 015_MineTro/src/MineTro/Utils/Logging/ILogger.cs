using System;

namespace MineTro.Utils.Logging
{
  public interface ILogger
  {
    /// <summary>
    /// Logs the specified message.
    /// </summary>
    /// <param name="severity">Severity of the message</param>
    /// <param name="messages">Message to log</param>
    void Log(LogSeverity severity, params object[] messages);

    LogGroup BeginGroup(Object category);
    LogGroup BeginGroup();
    void EndGroup();
  }
}
