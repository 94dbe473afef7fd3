/*
 * WPF user control code-behind that only builds the content declared in its XAML.
 */
using System.Windows.Controls;
using System.Windows;

namespace MineTro.Presenter
{
    /// <summary>
    /// LogoAndText.xaml 的交互逻辑
    /// </summary>
    public partial class LogoAndText : UserControl
    {
        public LogoAndText()
        {
            // Builds the markup's elements; named fields stay null until this call runs.
            InitializeComponent();
        }
    }
}
