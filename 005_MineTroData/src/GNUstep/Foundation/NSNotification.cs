/*
 * Holds a notification's name, an optional sender object and an optional dictionary of extra data.
 * Both shorter constructors and both static factories end up in the three-argument constructor,
 * and the accessors return the stored references.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace GNUstep.Foundation
{
	public class NSNotification
	{
		private string name;
		private object userObject;
		private IDictionary<object,object> info;
		
		public NSNotification(string name)
			: this(name, null, null)
		{
		}
		
		public NSNotification(string name, object userObject)
			: this(name, userObject, null)
		{
		}
		
		/// <summary>
		/// Null is accepted for every argument. The shorter overloads pass null for whatever they
		/// omit, so UserInfo() returns null, not an empty dictionary, when no info was given.
		/// </summary>
		public NSNotification(string name, object userObject, IDictionary<object,object> info)
		{
			this.name = name;
			this.userObject = userObject;
			this.info = info;
		}
		
		public virtual object Object()
		{
			return(userObject);
		}
		
		public virtual IDictionary<object,object> UserInfo()
		{
			return(info);
		}
		
		public static NSNotification cls_NotificationWithNameObject(string _name, object _object)
		{
			return(new NSNotification(_name, _object));
		}

		public static NSNotification cls_NotificationWithNameObjectUserInfo(string _name, object _object, IDictionary<object,object> _info)
		{
			return(new NSNotification(_name, _object, _info));
		}

		public virtual string Name()
		{
			return(name);
		}
	}
}
