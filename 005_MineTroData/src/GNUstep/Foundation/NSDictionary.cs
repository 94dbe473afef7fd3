using System.Collections.Generic;

namespace GNUstep.Foundation
{
	/// <summary>
	/// Objects stored under keys. It is also the user-info dictionary of a notification.
	/// </summary>
	public class NSDictionary : Dictionary<object, object>, id
	{
		public virtual NSDictionary Init()
		{
			return this;
		}

		/// <summary>
		/// Returns null for a key that is not there.
		/// </summary>
		public virtual id ObjectForKey(id key)
		{
			object value;
			return key != null && TryGetValue(key, out value) ? value as id : null;
		}
	}
}
