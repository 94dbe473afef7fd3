/// <summary>
/// The space that an item bound to the top keeps across the axis: the minimum padding.
/// </summary>
internal partial class PolygonArranger
{
    private double GetMinimumPaddingSpace(ArrangeItem item)
    {
        return _minimumPadding;
    }
}
