namespace GNUstep.Foundation
{
	/// <summary>
	/// A block of bytes.
	/// </summary>
	public class NSData : NSObject
	{
		readonly byte[] _bytes;

		public NSData(byte[] bytes)
		{
			_bytes = bytes ?? new byte[0];
		}
	}
}
