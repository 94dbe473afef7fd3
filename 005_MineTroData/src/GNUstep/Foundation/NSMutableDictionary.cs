namespace GNUstep.Foundation
{
	/// <summary>
	/// A dictionary whose entries can be set and removed.
	/// </summary>
	public class NSMutableDictionary : NSDictionary
	{
		public virtual NSMutableDictionary InitWithCapacity(uint capacity)
		{
			return this;
		}

		public virtual NSMutableDictionary InitWithDictionary(NSDictionary dictionary)
		{
			foreach (var entry in dictionary)
				this[entry.Key] = entry.Value;
			return this;
		}

		public virtual void SetObjectForKey(id value, id key)
		{
			this[key] = value;
		}

		/// <summary>
		/// A null value removes the key.
		/// </summary>
		public virtual void SetValueForKey(id value, NSString key)
		{
			if (value == null)
				Remove(key);
			else
				this[key] = value;
		}

		public virtual void RemoveObjectForKey(id key)
		{
			Remove(key);
		}
	}
}
