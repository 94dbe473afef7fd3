using MineTro.Extensibility;
using MineTro.Presenter;

namespace MineTro.Gui.Controls
{
    /// <summary>
    ///     CharacterCommandsGroupPanel.xaml 的交互逻辑
    /// </summary>
    public partial class CharacterCommandsGroupPanel
    {
        public CharacterCommandsGroupPanel()
        {
            InitializeComponent();
        }
    }
}
