/*
 * Presenter ribbon tab; the constructor only loads its XAML content.
 */
using DevComponents.WpfRibbon;

namespace MineTro.MainApplication.Ribbon
{
	public partial class PresenterRibbonTab : RibbonBarPanel
	{
		public PresenterRibbonTab()
		{
			this.InitializeComponent();
		}
	}
}
