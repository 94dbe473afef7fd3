// Stand-in for DevComponents DotNetBar (not served by any registry): a check box item's change,
// with the item as it stands after it and where the change came from.
using System;

namespace DevComponents.DotNetBar
{
	public class CheckBoxChangeEventArgs : EventArgs
	{
		public CheckBoxChangeEventArgs(CheckBoxItem newChecked, eEventSource eventSource)
		{
			NewChecked = newChecked;
			EventSource = eventSource;
		}

		public CheckBoxItem NewChecked { get; private set; }

		public eEventSource EventSource { get; private set; }
	}
}
