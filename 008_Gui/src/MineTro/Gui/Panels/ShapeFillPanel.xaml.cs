/*
 * Code-behind for a panel whose markup holds one CommandComboBox; the constructor only loads that
 * markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Media;
using MineTro.Gui.ViewModel;
using MineTro.Gui.ViewModel.NodeParts;
using Colors = System.Windows.Media.Colors;
using UserControl = System.Windows.Controls.UserControl;

namespace MineTro.Gui.Panels
{
	public partial class ShapeFillPanel : UserControl
	{
		public ShapeFillPanel()
		{
			InitializeComponent();
		}
	}
}
