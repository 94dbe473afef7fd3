/*
 * A drop-down button control whose content is declared in its paired XAML markup.
 */
using System.Windows.Markup;
using MineTro.Wpf.Controls;

namespace MineTro.Gui.Controls
{
    /// <summary>
    /// Interaction logic for AttachShapeDropDown.xaml
    /// </summary>
    public partial class AttachShapeDropDown : NMButtonDropDown
    {
        public AttachShapeDropDown()
        {
            // Builds the content declared in the paired XAML for this instance.
            InitializeComponent();
        }
    }
}
