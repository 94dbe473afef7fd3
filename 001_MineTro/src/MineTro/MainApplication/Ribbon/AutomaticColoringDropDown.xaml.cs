/*
 * Code-behind for a drop-down button derived from NMButtonDropDown; it adds no logic beyond
 * loading its XAML-defined content when constructed.
 */
namespace MineTro.MainApplication.Ribbon {
    using MineTro.Extensibility;
    using MineTro.Wpf;
    using MineTro.Wpf.Controls;
    using System.Windows;

    /// <summary>
    /// Interaction logic for AutomaticColoringDropDown.xaml
    /// </summary>
    public partial class AutomaticColoringDropDown : NMButtonDropDown
    {
        public AutomaticColoringDropDown()
        {
            this.InitializeComponent();
        }
    }
}
