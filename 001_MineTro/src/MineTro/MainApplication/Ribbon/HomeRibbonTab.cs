/*
 * Home ribbon tab whose editing group's dialog launcher opens the format panel of the enclosing
 * DocumentWindow, using a panel name looked up in the string table.
 */
using System.Windows;
using DevComponents.WpfRibbon;

namespace MineTro.MainApplication.Ribbon
{
	public partial class HomeRibbonTab : RibbonBarPanel
	{
		public HomeRibbonTab()
		{
			this.InitializeComponent();
		}

		private void ribbonBarEditing_LaunchDialog(object sender, RoutedEventArgs e)
		{
			((DocumentWindow)Window.GetWindow(this)).ShowFormatPanel(StringTable.LookupString(34833));
		}
	}
}
