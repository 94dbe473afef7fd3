using DevComponents.WPF.Controls;
using MineTro.Common.Model;
using MineTro.Common.MVC;
using MineTro.Gui.Dialogs;
using MineTro.Presenter;
using MineTro.Presenter.Common;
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
            InitializeComponent();
        }
    }
}
