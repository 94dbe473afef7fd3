using System.Collections.Generic;

namespace GNUstep.Foundation
{
	/// <summary>
	/// An ordered list of objects that can grow.
	/// </summary>
	public class NSMutableArray : List<id>, id
	{
		public virtual NSMutableArray InitWithCapacity(uint capacity)
		{
			Capacity = (int)capacity;
			return this;
		}

		public virtual void AddObject(id value)
		{
			Add(value);
		}
	}
}
