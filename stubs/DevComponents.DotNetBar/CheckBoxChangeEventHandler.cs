// Stand-in for DevComponents DotNetBar (not served by any registry): the handler of a check box
// item's CheckedChanged.
namespace DevComponents.DotNetBar
{
	public delegate void CheckBoxChangeEventHandler(object sender, CheckBoxChangeEventArgs e);
}
