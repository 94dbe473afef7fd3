/*
 * Holds one log record, its severity, message objects, categories and thread name, each as a plain
 * settable property with no checks.
 */
using System;

namespace MineTro.Utils.Logging
{
  public class LogEntry
  {
    private object[] _messages;
    private LogSeverity _severity;
    private string _threadName;
    private object[] _categories;
    /// <summary>
    /// Set to local time when the entry is constructed, unless the setter replaces it afterwards.
    /// </summary>
    private DateTime _dateTime = DateTime.Now;

    #region Properties
    public DateTime DateTime
    {
      get { return _dateTime; }
      set { _dateTime = value; }
    }

    public object[] Messages
    {
      get { return _messages; }
      set { _messages = value; }
    }

    public object[] Categories
    {
      get { return _categories; }
      set { _categories = value; }
    }

    public LogSeverity Severity
    {
      get { return _severity; }
      set { _severity = value; }
    }

    public string ThreadName
    {
      get { return _threadName; }
      set { _threadName = value; }
    }
    #endregion
  }
}
