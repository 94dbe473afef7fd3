/*
 * Defines a log sink that turns a message into text through a lazily created formatter and passes
 * the line to WriteLine. A file sink writes those lines to a StreamWriter under a lock on the
 * writer. Disposing the file sink closes the writer, after which writes are silently ignored.
 */
using System;
using System.IO;

namespace MineTro.Utils.Logging
{
	public abstract class LogSink : IDisposable
	{
		public LogSink() {}
		~LogSink() { Dispose(false); }

		LogEntryFormatter _formatter;
		public LogEntryFormatter Formatter
		{
			get
			{
				if(_formatter == null)
					_formatter = new LogEntryFormatter();
				return _formatter;
			}
			set { _formatter = value; }
		}

		public abstract void Write(string s);
		public abstract void WriteLine(string s);

		/// <summary>
		/// Sinks start at Info; nothing here compares messages against it.
		/// </summary>
		LogSeverity _severity = LogSeverity.Info;
		public LogSeverity SeverityTreshHold
		{
			get { return _severity; }
			set { _severity = value; }
		}

		public virtual void Write(LogMessage entry)
		{
			WriteLine(Formatter.ToString(entry));
		}

		public virtual void Flush()
		{
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}



	public class FileSink : LogSink
	{
		StreamWriter _sw;
		String _file;
		public String File
		{
			get { return _file; }
		}

		public StreamWriter Writer
		{
			get { return _sw; }
		}

		public FileSink(String file)
		{
			if(String.IsNullOrEmpty(file))
				throw new ArgumentException("file is null");
			_file = file;
			// The second argument appends to an existing file instead of overwriting it.
			_sw = new StreamWriter(file, true);
		}

		public FileSink(StreamWriter outfile)
		{
			if(outfile == null)
				throw new ArgumentNullException("outfile");
			_sw = outfile;
		}

		public override void Write(String s)
		{
			if(_sw != null)
				lock(_sw) _sw.Write(s);
		}

		public override void WriteLine(String s)
		{
			if(_sw != null)
				lock(_sw) _sw.WriteLine(s);
		}

		public override void Flush()
		{
			if(_sw != null)
				lock(_sw) _sw.Flush();
		}

		protected override void Dispose(bool disposing)
		{
			// The writer is only closed on explicit disposal; a finalizer run passes false and
			// leaves it untouched.
			if(disposing) { if(_sw != null) _sw.Dispose(); _sw = null; };
			base.Dispose(disposing);
		}
	}


}
