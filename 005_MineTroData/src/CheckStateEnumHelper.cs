/*
 * Converts between WinForms CheckState and the integers -1, 0 and 1; anything else falls back to
 * Unchecked or 0.
 */
using System.Windows.Forms;

namespace MineTro.Data
{
	public static class CheckStateEnumHelper
	{
		public static CheckState FromValue(int value)
		{
			switch (value) {
				case -1:
					return CheckState.Indeterminate;
				case  0:
					return CheckState.Unchecked;
				case  1:
					return CheckState.Checked;
			}
			// Any value outside -1..1, e.g. 2, ends here.
			return CheckState.Unchecked;
		}
		
		public static int ToValue(CheckState state)
		{
			switch (state) {
				case CheckState.Checked:
					return 1;
				case CheckState.Indeterminate:
					return -1;
				case CheckState.Unchecked:
				default:
					return 0;
			}
		}
	}
}
