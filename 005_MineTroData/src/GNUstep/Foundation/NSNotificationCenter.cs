/*
 * Keeps one lazily created shared center and sends each posted notification to whatever is
 * attached to the Notification delegate. If nothing is attached, posting does nothing.
 * PostNotificationNameObjectUserInfo builds the notification from its three parts and then posts
 * it.
 */
using System.Collections.Generic;

namespace GNUstep.Foundation
{
	//NSNotificationCenter
	public class NSNotificationCenter
	{
		public NSCallback Notification; //see NSNotification.cs
		
		private static NSNotificationCenter shared;
		public static NSNotificationCenter cls_DefaultCenter() //non standard
		{
			if (shared == null)
			{
				shared = new NSNotificationCenter();
			}
			return shared;
		}
		public virtual void PostNotification(NSNotification _notification)
		{
			if (Notification != null)
			{
				Notification(_notification);
			}
		}
		public virtual void PostNotificationNameObjectUserInfo(string _name,object _object, IDictionary<object,object> _info)
		{
			PostNotification(new NSNotification(_name, _object, _info));
		}
		
	}
}
