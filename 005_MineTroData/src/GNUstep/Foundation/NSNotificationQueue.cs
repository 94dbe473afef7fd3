using System;
using System.Collections.Generic;

namespace GNUstep.Foundation
{
	/// <summary>
	/// Holds notifications to be posted later through the default center: NSPostNow posts at once,
	/// the other styles wait until PostPending is called or the Windows Forms loop goes idle.
	/// </summary>
	public class NSNotificationQueue
	{
		static NSNotificationQueue shared;
		readonly Queue<NSNotification> _pending = new Queue<NSNotification>();

		NSNotificationQueue()
		{
			System.Windows.Forms.Application.Idle += (sender, e) => PostPending();
		}

		public static NSNotificationQueue cls_DefaultQueue()
		{
			if (shared == null)
				shared = new NSNotificationQueue();
			return shared;
		}

		public virtual void EnqueueNotificationPostingStyle(NSNotification notification, NSPostingStyle style)
		{
			if (style == NSPostingStyle.NSPostNow)
				NSNotificationCenter.cls_DefaultCenter().PostNotification(notification);
			else
				_pending.Enqueue(notification);
		}

		public void PostPending()
		{
			while (_pending.Count > 0)
				NSNotificationCenter.cls_DefaultCenter().PostNotification(_pending.Dequeue());
		}
	}
}
