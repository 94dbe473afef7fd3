/*
 * Code-behind with no logic of its own; the constructor only loads the control's markup-defined
 * parts.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MineTro.Wpf.Controls;

namespace MineTro.MainApplication.Ribbon
{
    public partial class BoundaryShapeDropDown : NMButtonDropDown
    {
        public BoundaryShapeDropDown()
        {
            // Builds the element tree from the markup; without this call the drop-down would show
            // no content.
            this.InitializeComponent();
        }
    }
}
