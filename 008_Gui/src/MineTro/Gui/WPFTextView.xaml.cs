/*
 * Hosts a text view declared in XAML and attaches its command bindings once InitializeComponent
 * has created it.
 */
using System.Windows;
using System.Windows.Controls;
using PowerGui.Text;

namespace MineTro.GUI
{
    public partial class WpfTextView : UserControl
    {
        public WpfTextView()
        {
            InitializeComponent();
            TextViewCommandBindings.InitializeBindings(this, view);
        }
    }
}
