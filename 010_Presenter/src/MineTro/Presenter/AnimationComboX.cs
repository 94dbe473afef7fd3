/*
 * Builds this layer's visual content: once the XAML tree is loaded, two AuroraLine1 and two
 * AuroraLine2 instances are added to the colorDodge panel, and Dispose releases nothing.
 */
using System;
using System.Windows.Controls;

namespace MineTro.Presenter
{
    /// <summary>
    /// Interaction logic for AnimationComboX.xaml
    /// </summary>
    public partial class AnimationComboX : IDisposable
    {
        public AnimationComboX()
        {
            InitializeComponent();

            colorDodge.Children.Add(new AuroraLine1());
            colorDodge.Children.Add(new AuroraLine1());

            colorDodge.Children.Add(new AuroraLine2());
            colorDodge.Children.Add(new AuroraLine2());
        }

        public void Dispose()
        {
        }
    }
}
