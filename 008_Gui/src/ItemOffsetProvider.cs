using System;

/// <summary>
/// Gives a PolygonArranger the offset across its axis that each item takes in a tree,
/// as worked out by the layout that owns the items.
/// </summary>
internal class ItemOffsetProvider
{
    private readonly Func<ArrangeItem, double> _getOffset;

    public ItemOffsetProvider(Func<ArrangeItem, double> getOffset)
    {
        _getOffset = getOffset;
    }

    public double GetOffset(ArrangeItem item)
    {
        return _getOffset(item);
    }
}
