/*
 * View ribbon tab; the constructor only loads its XAML content.
 */
using DevComponents.WpfRibbon;

namespace MineTro.MainApplication.Ribbon
{
	public partial class ViewRibbonTab : RibbonBarPanel
	{
		public ViewRibbonTab()
		{
			this.InitializeComponent();
		}
	}
}
