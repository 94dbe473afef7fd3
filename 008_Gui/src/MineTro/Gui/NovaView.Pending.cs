// Placeholder until NovaView.cs ... NovaView.7.cs build: the one member that NMRuntime reads.
// Remove this file when they come into the build.
namespace MineTro.GUI
{
    public partial class NovaView : PowerGui.Controls.ScrollView
    {
        public MineTro.Data.NMMap Map { get; set; }
    }
}
