/*
 * Code-behind for a WPF user control whose constructor loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace MineTro.Connect
{
    public partial class ConnectLogo : UserControl
    {
        public ConnectLogo()
        {
            InitializeComponent();
        }
    }
}
