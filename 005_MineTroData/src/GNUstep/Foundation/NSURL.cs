/*
 * Stores a URL string without changing it and returns it exactly as it was given.
 */
namespace GNUstep.Foundation
{
	public class NSURL
	{
		private string _url;
		public virtual string AbsoluteString()
		{
			return _url;
		}		
		public static object cls_URLWithString(string aUrlString)
		{
			NSURL url = new NSURL();
			url._url = aUrlString;
			return url;
		}
	}
}
