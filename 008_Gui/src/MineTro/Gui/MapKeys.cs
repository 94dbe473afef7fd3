/*
 * Holds one shared NSString key, "outlineNumberKey", created once for reuse.
 */
using GNUstep.Foundation;

namespace MineTro.GUI
{
	class MapKeys
	{
		public MapKeys ()
		{
		}
		public static readonly NSString OutlineNumber = new NSString ("outlineNumberKey");
	}
}
