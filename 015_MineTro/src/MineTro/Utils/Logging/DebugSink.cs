/*
 * Log sink whose two string-writing methods discard their input.
 */
namespace MineTro.Utils.Logging
{
	public class DebugSink : LogSink
	{
		public override void Write(string s)
		{
			
		}
		public override void WriteLine(string s)
		{
			
		}
		public DebugSink() : base()
		{
			
		}
	}
	
}
