/*
 * Code-behind for a XAML-defined control whose constructor only loads its markup.
 */
using DevComponents.WPF.Controls;
using MineTro.Presenter;
using MineTro.Utils;

namespace MineTro.Gui.Controls
{
    /// <summary>
    /// Interaction logic for ShapeFillDropDown.xaml
    /// </summary>
    public partial class ShapeFillDropDown
    {

        public ShapeFillDropDown()
        {
            // Builds the control's content from its XAML; without this call that content is never
            // created.
            InitializeComponent();
        }
    }
}
