namespace MineTro.Gui.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for EffectEditor.xaml
    /// </summary>
    public partial class EffectEditor 
        : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EffectEditor"/> class.
        /// </summary>
        public EffectEditor()
        {
            this.InitializeComponent();
        }
    }
}
