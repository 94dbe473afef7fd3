// Stand-in for DevComponents.WPF.Controls (not served by any registry): how AdvTree looks for an item.
namespace DevComponents.WPF.Controls
{
    public enum AdvTreeNodeSearchMethod
    {
        DepthFirst
    }
}
