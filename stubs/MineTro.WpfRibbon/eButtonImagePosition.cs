// Stand-in for DevComponents.WpfRibbon (not served by any registry): where a ribbon button shows its image.
namespace DevComponents.WpfRibbon
{
    public enum eButtonImagePosition
    {
        Left,
        Right,
        Top,
        Bottom
    }
}
