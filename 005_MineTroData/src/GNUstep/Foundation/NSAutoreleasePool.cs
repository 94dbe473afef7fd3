namespace GNUstep.Foundation
{
	/// <summary>
	/// Marks a stretch of work whose temporary objects are released together when it is disposed.
	/// </summary>
	public class NSAutoreleasePool : NSObject
	{
	}
}
