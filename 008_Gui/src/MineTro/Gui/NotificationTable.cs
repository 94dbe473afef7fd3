/*
 * Maps each notification name to one callback: assigning replaces the previous callback, assigning
 * null removes the entry, and reading a missing name yields null.
 */
using System;
using System.Collections.Generic;
using GNUstep.Foundation;

namespace MineTro.GUI
{
	public class NotificationTable
	{
		public Action<NSNotification> this [ string key ]
		{
			get {
				Action<NSNotification> callback;
				if (observers.TryGetValue(key, out callback)) {
					return callback;
				}
				return null;
			}
			set {
				if (value == null)
				{
					observers.Remove (key);
					return;
				}
				observers[key] = value;
			}
		}
		public bool ContainsKey(string key)
		{
			return observers.ContainsKey(key);
		}
		
		public int Count { get { return observers.Count; } }
		public IEnumerable<string> Keys { get { return observers.Keys; } }

		private Dictionary<string, Action<NSNotification>> observers = new Dictionary<string, Action<NSNotification>> ();
	}
}
