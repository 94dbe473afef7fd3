/*
 * Ribbon drop-down button; the constructor loads its markup layout.
 */
using MineTro.Wpf.Controls;

namespace MineTro.MainApplication.Ribbon
{
	public partial class MapBackgroundDropDown : NMButtonDropDown
	{
		public MapBackgroundDropDown()
		{
			InitializeComponent();
		}
	}
}
