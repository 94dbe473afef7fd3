namespace GNUstep.AppKit
{
	/// <summary>
	/// The one application object.
	/// </summary>
	public class NSApplication
	{
		static NSApplication shared;

		public static NSApplication cls_SharedApplication()
		{
			if (shared == null)
				shared = new NSApplication();
			return shared;
		}
	}
}
