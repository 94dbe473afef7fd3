/*
 * Extends the drop-down button base control; its constructor builds the content declared in the
 * class's WPF markup.
 */
using System.Windows.Controls;
using ItemsControl = System.Windows.Controls.ItemsControl;
using Orientation = System.Windows.Controls.Orientation;
using ToolBar = System.Windows.Controls.ToolBar;

namespace MineTro.Gui.Controls
{
	public partial class ShapeEffectsDropDown : MineTro.Wpf.Controls.NMButtonDropDown
	{
		public ShapeEffectsDropDown()
		{
			// Skipping this call would leave the markup-defined elements unbuilt.
			InitializeComponent();
		}
	}
}
