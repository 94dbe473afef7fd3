using System.Collections.Generic;
using System.Windows;
using MineTro.Utils;

/// <summary>
/// Finds the shortest move, along one of the allowed directions, that takes a convex polygon off another.
/// </summary>
internal static class OverlapResolver
{
    /// <summary>
    /// Gets the offset by which <paramref name="shape"/> must move so that it no longer overlaps
    /// <paramref name="obstacle"/>; zero when they do not overlap. A flipped direction is followed
    /// forwards, any other backwards.
    /// </summary>
    public static Vector GetSeparation(Polygon shape, Polygon obstacle, IEnumerable<LinkOffset> directions)
    {
        Vector best = new Vector(0, 0);
        if (!WpfGeometry.DoPolygonsOverlap(shape, obstacle))
        {
            return best;
        }
        double bestLength = double.MaxValue;
        foreach (LinkOffset direction in directions)
        {
            Vector axis = direction.Offset;
            if (axis.Length == 0)
            {
                continue;
            }
            axis.Normalize();
            double before, after;
            WpfGeometry.GetConvexPolygonDistance(shape, obstacle, axis, false, out before, out after);
            double distance = direction.IsFlipped ? -after : before;
            if (System.Math.Abs(distance) < bestLength)
            {
                bestLength = System.Math.Abs(distance);
                best = axis * distance;
            }
        }
        return best;
    }
}
