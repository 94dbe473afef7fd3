using System.Collections.Generic;
using System.Windows;
using MineTro.Utils;

/// <summary>
/// An item that a PolygonArranger stacks along its axis: its location, the item it rests on, the
/// spacing it keeps to its neighbour and its offset across the axis.
/// </summary>
internal interface ArrangeItem
{
    Point Location { get; set; }

    /// <summary>
    /// The item this one was pushed against and rests on, or null.
    /// </summary>
    ArrangeItem Anchor { get; set; }

    /// <summary>
    /// The distance along the axis to keep from the previous item; zero when it only keeps the minimum spacing.
    /// </summary>
    double VerticalRequirement { get; set; }

    /// <summary>
    /// The offset across the axis that the item takes by itself.
    /// </summary>
    double DeltaY { get; set; }

    /// <summary>
    /// The extra offset across the axis given to the item by the arranger.
    /// </summary>
    double UnforcedDeltaY { get; set; }

    /// <summary>
    /// True when the item keeps its own place and is not spread with the others.
    /// </summary>
    bool IgnoreForSpacing { get; set; }

    /// <summary>
    /// True when the item is bound to the top and keeps the minimum padding across the axis.
    /// </summary>
    bool BindToTop { get; }

    /// <summary>
    /// The outlines of the item, relative to its location.
    /// </summary>
    IEnumerable<Polygon> GetAssociatedPolygons();
}
