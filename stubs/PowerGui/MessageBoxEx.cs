// Stand-in for PowerGui (not served by any registry): a message box, shown as the Windows Forms one.
using System.Windows.Forms;

namespace PowerGui
{
	public static class MessageBoxEx
	{
		public static DialogResult Show(string text)
		{
			return MessageBox.Show(text);
		}

		public static DialogResult Show(string text, string caption)
		{
			return MessageBox.Show(text, caption);
		}

		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
		{
			return MessageBox.Show(text, caption, buttons);
		}

		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBox.Show(text, caption, buttons, icon);
		}
	}
}
