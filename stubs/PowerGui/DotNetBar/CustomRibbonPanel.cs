// Stand-in for PowerGui's DotNetBar extensions (not served by any registry): the panel of a ribbon
// tab, a plain panel on which the tab's bars stand, docked side by side.
using System.Windows.Forms;

namespace PowerGui.DotNetBar
{
	public class CustomRibbonPanel : Panel
	{
	}
}
