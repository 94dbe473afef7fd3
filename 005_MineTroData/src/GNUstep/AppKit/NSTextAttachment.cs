/*
 * Holds an attachment's file name and its bytes. The name can be changed later; the array is
 * stored and returned as passed, without copying.
 */
using GNUstep.Foundation;

namespace GNUstep.AppKit
{
	/// <summary>
	/// NSTextAttachment
	/// </summary>
	public class NSTextAttachment
	{
		private byte[] _data;
		private string _fileName;

		public NSTextAttachment(string filename, byte[] data)
		{
			_fileName = filename;
			_data = data;
		}

		public byte[] Data
		{
			get { return _data; }
		}

		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}
	}
}
