// Stand-in for PowerGui.Text (not served by any registry): a value before and after a change.
using System;

namespace PowerGui.Text
{
	public class ChangedEventArgs<T> : EventArgs
	{
		public ChangedEventArgs(T oldValue, T newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}

		public T OldValue { get; private set; }

		public T NewValue { get; private set; }
	}
}
