/*
 * Partial code-behind for a drop-down button; the constructor loads its markup through
 * InitializeComponent.
 */
using System.Windows;

namespace MineTro.Gui.Controls
{
    /// <summary>
    /// Interaction logic for ShapeOutlineDropDown.xaml
    /// </summary>
    public partial class ShapeOutlineDropDown : Wpf.Controls.NMButtonDropDown
    {
        public ShapeOutlineDropDown()
        {
            InitializeComponent();
        }
    }
}
