// Stand-in for DevComponents.WpfRibbon (not served by any registry): the side a drop-down opens to.
namespace DevComponents.WpfRibbon
{
    public enum eExpandPosition
    {
        Left,
        Right,
        Bottom
    }
}
