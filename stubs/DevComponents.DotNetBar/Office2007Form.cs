// Stand-in for DevComponents DotNetBar (not served by any registry): the Office 2007 styled form,
// a plain Windows Forms form.
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public class Office2007Form : Form
	{
	}
}
