/*
 * Sets up the GNUstep application kit once and routes notifications from the default notification
 * center to C# callbacks registered by name in Observers. Posting helpers either post at once
 * through the default center or enqueue on the default notification queue with a chosen posting
 * style. Incoming notifications are looked up by the C string of their name; unknown names are
 * dropped, optionally with a console line, and known ones run their callback. Three flags choose
 * which cases are written to the console.
 */
using System;
using GNUstep.AppKit;
using GNUstep.Foundation;

namespace MineTro.GUI
{
	public class ObjectiveCBridge
	{
		private static bool 	_logRegisteredNotification = false;
		private static bool 	_logUnregisteredNotification = false;
		
		public static bool Initialized { get { return initialized; } }
		
		public static void Init ()
		{
			if (initialized)
				return;
			
			// The temporary pool releases objects autoreleased while the shared application and
			// the center subscription are set up.
			using (NSAutoreleasePool a = new NSAutoreleasePool ()) {
				a.Init ();

				// initialize ApplicationKit
				NSApplication.cls_SharedApplication ();

				// register custom function for NSNotifications we want to catch (LEAVE IT HERE!)
				NSNotificationCenter.cls_DefaultCenter ().
					Notification += new NSCallback (OnNSNotification);
			}
			
			// Set only after setup completes, so an exception during setup leaves Init callable
			// again.
			initialized = true;
		}
		
		public static void PostNotification(NSNotification n)
		{
			NSNotificationCenter.cls_DefaultCenter().PostNotification(n);
		}
		public static void PostNotification(string name, id obj)
		{
			PostNotification (name, obj, null);
		}
		public static void PostNotification(string name, id obj, NSDictionary dict)
		{
			if (name == null)
				throw new ArgumentNullException ("name");
			
			NSNotificationCenter.cls_DefaultCenter()
				.PostNotificationNameObjectUserInfo(new NSString(name), obj, dict);
		}
		public static void PostNotificationLater(NSNotification notification, NSPostingStyle when)
		{
			if (notification == null)
				throw new ArgumentNullException("notification");
			
			NSNotificationQueue.cls_DefaultQueue().EnqueueNotificationPostingStyle (notification, when);
		}
		
		public static void PostNotificationLater(string name, id obj, NSPostingStyle when)
		{
			if (name == null)
				throw new ArgumentNullException ("name");
			
			// Name and object are wrapped into a notification without user info before being
			// queued.
			PostNotificationLater (NSNotification.cls_NotificationWithNameObject (new NSString(name), obj), when);
		}
		public static void PostNotificationLater(string name, id obj, NSDictionary userinfo, NSPostingStyle when)
		{
			if (name == null)
				throw new ArgumentNullException ("name");
			
			PostNotificationLater (NSNotification.cls_NotificationWithNameObjectUserInfo (new NSString(name), obj, userinfo), when);
		}
		
		public static bool LogRegisteredNotification
		{
			get { return _logRegisteredNotification; }
			set { if(_logRegisteredNotification != value) _logRegisteredNotification = value; }
		}
		public static bool LogUnregisteredNotification
		{
			get { return _logUnregisteredNotification; }
			set { if(_logUnregisteredNotification != value) _logUnregisteredNotification = value; }
		}
		
		#region Notification stuff
		private static void OnNSNotification(NSNotification n){
			if (observers == null)
				return;
			
			if (n == null)
				return;
			
			NSString name = n.Name();
			if (name == null)
				return;
			
			string cNameName = name.CString();
			

			// This flag reports every named notification independently of the two narrower flags,
			// so a registered name can be printed twice when both are set.
			if (LogAllNotification)
			{
				bool known = observers.ContainsKey (cNameName);
				string s = known ? "(registered)" : "(unregistered)";
				Console.WriteLine("OnNSNotification {0} ({{Name: {1}, Object: {2}}})", s, cNameName, n.Object() );
			}
			// Names whose callback was set to null were removed from the table, so they also end
			// here.
			if(!observers.ContainsKey(cNameName))
			{
				if (LogUnregisteredNotification)
					Console.WriteLine("OnNSNotification (unregistered)({{Name: {0}, Object: {1}}})", cNameName, n.Object() );
					return;
			}
			if (_logRegisteredNotification)
			{
				Console.WriteLine("OnNSNotification (registered)({{Name: {0}, Object: {1}}})", cNameName, n.Object() );
			}
			// The callback is invoked directly from within this handler.
			observers[cNameName](n);
		}
		
		public static bool LogAllNotification = false;
		static NotificationTable observers = new NotificationTable ();

		public static NotificationTable Observers { get { return observers; } }
		
		#endregion

		private static bool initialized = false;
	}
}
