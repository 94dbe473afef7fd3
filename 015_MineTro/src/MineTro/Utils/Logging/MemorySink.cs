using System.Collections.Generic;

namespace MineTro.Utils.Logging
{
	/// <summary>
	/// A log sink for in-memory operations, such as logs for in-UI display
	/// </summary>
	public class MemorySink : LogSink
	{
		#region Constructor
		public MemorySink()
			: base()
		{
			
		}
		#endregion
		#region Entries
		List<LogMessage> mEntries = new List<LogMessage>();
		public IList<LogMessage> Entries
		{
			get
			{
				return mEntries;
			}
		}
		#endregion
		
		#region ILogSink
		
		public override void Write(LogMessage entry)
		{
			lock(mEntries)
			{
				mEntries.Add(entry);
			}
		}
		public override void Write(string s)
		{
			
		}
		public override void WriteLine(string s)
		{
			
		}
		#endregion
	}
}
