/*
 * User control for a side panel header; its markup supplies the layout.
 */
using System.Windows.Controls;

namespace MineTro.MainApplication
{
	public partial class GenericSidePanelHeader : UserControl
	{
		public GenericSidePanelHeader()
		{
			InitializeComponent();
		}
	}
}
