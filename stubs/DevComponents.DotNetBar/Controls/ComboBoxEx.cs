// Stand-in for DevComponents DotNetBar (not served by any registry): the combo box control of a
// combo box item, a Windows Forms drop-down list.
using System.Windows.Forms;

namespace DevComponents.DotNetBar.Controls
{
	public class ComboBoxEx : ComboBox
	{
		public ComboBoxEx()
		{
			DropDownStyle = ComboBoxStyle.DropDownList;
		}
	}
}
