using System;

namespace GNUstep.Foundation
{
	/// <summary>
	/// The root Foundation object. Init returns the object itself; Dispose releases nothing, as
	/// the garbage collector owns the memory.
	/// </summary>
	public class NSObject : id, IDisposable
	{
		public virtual NSObject Init()
		{
			return this;
		}

		public virtual void Dispose()
		{
		}
	}
}
