using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using MineTro;
using MineTro.Utils;

/// <summary>
/// Repositions diagram items along a rotatable axis so that they do not overlap other diagram shapes.
/// </summary>
internal partial class PolygonArranger
{
    #region constants

    private const string IgnoreForBaselineOffset = "IgnoreForBaselineOffset";

    #endregion constants

    #region private fields

    /// <summary>
    /// Rotation angle in degrees.
    /// </summary>
    private double _angle;

    private bool _spreadEvenly;

    /// <summary>
    /// Minimum space to keep between diagram objects.
    /// </summary>
    private double _minimumPadding;

    private ItemOffsetProvider _parentConnections;

    private double _minimumSpacing;

    private Vector _primaryDirection;
    private Vector _secondaryDirection;

    private bool _isReversed;

    private bool _isInverted;

    #endregion private fields

    #region constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="PolygonArranger"/> class.
    /// </summary>
    public PolygonArranger()
    {
        _primaryDirection = new Vector(1, 0);
        _secondaryDirection = new Vector(0, 1);
    }

    #endregion constructors

    #region fields

    /// <summary>
    /// Gets or sets a value indicating whether the items are spread evenly around their original extent.
    /// </summary>
    public bool SpreadEvenly
    {
        get { return _spreadEvenly; }
        set { _spreadEvenly = value; }
    }

    /// <summary>
    /// Gets or sets minimum space to keep between diagram objects.
    /// </summary>
    /// <value>
    /// The minimum padding.
    /// </value>
    public double Padding
    {
        get { return _minimumPadding; }
        set { _minimumPadding = value; }
    }

    /// <summary>
    /// Gets a value indicating whether an offset provider has been set.
    /// </summary>
    private bool IsTree
    {
        get { return Offsets != null; }
    }

    /// <summary>
    /// Gets or sets the provider of additional offsets for each item.
    /// </summary>
    public ItemOffsetProvider Offsets
    {
        get { return _parentConnections; }
        set { _parentConnections = value; }
    }

    /// <summary>
    /// Gets or sets the minimum distance between neighbouring items.
    /// </summary>
    public double MinimumSpacing
    {
        get { return _minimumSpacing; }
        set { _minimumSpacing = value; }
    }

    /// <summary>
    /// Gets or sets rotation angle in degrees.
    /// </summary>
    /// <value>
    /// The angle.
    /// </value>
    public double Rotation
    {
        get { return _angle; }
        set
        {
            if (Equals(_angle, value))
            {
                return;
            }
            _angle = value;
            _primaryDirection = new Vector(1, 0).Rotate(-value).Round(9);
            _secondaryDirection = new Vector(0, 1).Rotate(-value).Round(9);
        }
    }

    public bool IsReversed
    {
        get { return _isReversed; }
        set { _isReversed = value; }
    }

    public bool IsInverted
    {
        get { return _isInverted; }
        set { _isInverted = value; }
    }

    internal static bool IsPinned(Polygon shapeParent)
    {
        object value = shapeParent.GetValue(IgnoreForBaselineOffset);
        if (value != null)
        {
            return (bool)value;
        }
        return false;
    }

    internal static void SetPinned(Polygon shapeParent, bool val)
    {
        shapeParent.SetValue(IgnoreForBaselineOffset, val);
    }
    #endregion fields

    #region public methods

    /// <summary>
    /// Repositions all items so that they do not overlap other diagram objects.
    /// </summary>
    /// <param name="parents">The items.</param>
    /// <param name="allShapes">All shapes.</param>
    /// <param name="x">The extent to return if the operation is cancelled.</param>
    /// <returns>The overall spread of the items.</returns>
    public double ArrangeItems(ArrangeItem[] parents, IEnumerable<Polygon> allShapes, double x)
    {
        if (parents.IsEmpty())
        {
            return 0.0;
        }
        Polygon[] padded = allShapes.Select(polygon => polygon.GetInflatedPolygon(Padding / 2.0)).ToArray();
        ApplyOffsets(parents);
        if (parents.Any(parent => parent.IgnoreForSpacing))
        {
            return FindEqualSpacing(parents, padded, x);
        }
        if (parents.Length == 1)
        {
            parents.First().Location = GetPointWithY(parents.First(), 0);
        }
        double y = GetPointY(parents.First());
        bool keepOldOrder = !SpreadEvenly || parents.Length == 1;
        MoveParentsToBestSpot(parents, null, keepOldOrder ? padded : null, true, false, ArrangeMode.Ascending);
        if (OperationContext.IsCancelled)
        {
            return x;
        }
        if (!SpreadEvenly || parents.Length == 1)
        {
            return GetOverallParentSpread(parents);
        }
        double yOffset = (GetPointY(parents.Last()) + GetPointY(parents.First())) / 2.0;
        if (yOffset <= 1.0 && yOffset >= -1.0)
        {
            return GetOverallParentSpread(parents);
        }
        y -= yOffset;
        Vector offset = Vector.Multiply(y, _secondaryDirection);
        foreach (ArrangeItem parent in parents)
        {
            parent.Location += offset;
        }
        MoveParentsToBestSpot(parents, null, padded.ToArray(), false, false, ArrangeMode.Ascending);
        return GetOverallParentSpread(parents);
    }

    /// <summary>
    /// Places an item among the others and repositions the items before and after it so that nothing overlaps.
    /// </summary>
    /// <param name="allParents">All items, in order.</param>
    /// <param name="bestParent">The item to place.</param>
    /// <param name="allShapes">All shapes.</param>
    /// <param name="x">The extent to return if the operation is cancelled.</param>
    /// <returns>The overall spread of the items.</returns>
    public double InsertItem(ArrangeItem[] allParents, ArrangeItem bestParent, IEnumerable<Polygon> allShapes, double x)
    {
        int index = allParents.IndexOf(bestParent);
        bestParent.IgnoreForSpacing = true;
        bestParent.Anchor = null;
        Polygon[] padded = allShapes.Select(polygon => polygon.GetInflatedPolygon(Padding / 2.0, true)).ToArray();
        ArrangeItem[] before = allParents.Take(index).ToArray();
        ArrangeItem[] after = allParents.Skip(index + 1).ToArray();
        List<ArrangeItem> shapesOrder = new List<ArrangeItem>();
        MoveParentsToBestSpot(new ArrangeItem[] { bestParent }, null, padded, false, false, ArrangeMode.Ascending);
        bestParent.Anchor = null;
        shapesOrder.Add(bestParent);
        if (OperationContext.IsCancelled)
        {
            return x;
        }
        ApplyOffsets(allParents.Except(new ArrangeItem[] { bestParent }).ToArray());
        if (!before.IsEmpty())
        {
            if (IsTree)
            {
                MoveParentsToBestSpot(before, null, null, true, false, ArrangeMode.Ascending);
            }
            PushPast(bestParent, before.Last(), false);
            MoveParentsToBestSpot(Enumerable.Reverse(before).ToArray(), shapesOrder, padded, true, true, ArrangeMode.Descending);
            ReverseAnchors(before.Union(new ArrangeItem[] { bestParent }));
            shapesOrder.AddRange(before);
            if (OperationContext.IsCancelled)
            {
                return x;
            }
        }
        if (!after.IsEmpty())
        {
            if (IsTree)
            {
                MoveParentsToBestSpot(after, null, null, true, false, ArrangeMode.Ascending);
            }
            PushPast(bestParent, after.First(), true);
            MoveParentsToBestSpot(after, shapesOrder, padded, true, true, ArrangeMode.Ascending);
            if (OperationContext.IsCancelled)
            {
                return x;
            }
        }
        if (bestParent.Anchor == null)
        {
            if (index > 0)
            {
                ArrangeItem previousParent = allParents.GetPreviousOrDefault(bestParent);
                if (previousParent != null)
                {
                    bestParent.VerticalRequirement = GetRotatedLocation(bestParent).Y - GetRotatedLocation(previousParent).Y;
                }
                ArrangeItem nextParent = allParents.GetNextOrDefault(bestParent);
                if (nextParent != null && nextParent.Anchor == null)
                {
                    nextParent.VerticalRequirement = GetRotatedLocation(nextParent).Y - GetRotatedLocation(bestParent).Y;
                }
            }
            else if (allParents.Length > index + 1)
            {
                ArrangeItem nextParent = allParents[index + 1];
                nextParent.VerticalRequirement = GetRotatedLocation(nextParent).Y - GetRotatedLocation(bestParent).Y;
            }
        }
        else
        {
            ArrangeItem sibling = allParents.GetNextOrDefault(bestParent);
            if (sibling != null && sibling.Anchor == null)
            {
                sibling.VerticalRequirement = GetRotatedLocation(sibling).Y - GetRotatedLocation(bestParent).Y;
            }
        }
        double deltaY = GetRotatedLocation(bestParent).X;
        if (!IsInverted)
        {
            deltaY *= -1;
        }
        bestParent.DeltaY = deltaY;
        return GetOverallParentSpread(allParents);
    }

    #endregion public methods

    #region properties
    /// <summary>
    /// Gets the directions in which items may be pushed away from other shapes.
    /// </summary>
    private LinkOffset[] parentDirections
    {
        get
        {
            bool dirUp = IsInverted;
            Vector vDirection = new Vector(1, 0);
            if (IsReversed)
            {
                vDirection = new Vector(0, 1);
                if (IsInverted)
                {
                    if (Rotation > 90)
                    {
                        dirUp = false;
                    }
                    else
                    {
                        vDirection = new Vector(1, 0);
                    }
                }
                else
                {
                    if (!(Rotation < 90))
                    {
                        vDirection = new Vector(1, 0);
                    }
                    dirUp = true;
                }
            }
            return new LinkOffset[] { new LinkOffset(vDirection, dirUp) };
        }
    }

    #endregion properties

    #region private methods

    /// <summary>
    /// Swaps the anchor links of the given items so that each anchor points back to the item that rested on it.
    /// </summary>
    private void ReverseAnchors(IEnumerable<ArrangeItem> items)
    {
        Dictionary<ArrangeItem, ArrangeItem> anchors = new Dictionary<ArrangeItem, ArrangeItem>();
        foreach (ArrangeItem item in items)
        {
            anchors[item] = item.Anchor;
            item.Anchor = null;
        }
        foreach (KeyValuePair<ArrangeItem, ArrangeItem> pair in anchors)
        {
            if (pair.Value != null)
            {
                pair.Value.Anchor = pair.Key;
            }
        }
    }

    /// <summary>
    /// Gets the location of the item in rotated space.
    /// </summary>
    private Point GetRotatedLocation(ArrangeItem shape)
    {
        return shape.Location.Rotate(Rotation);
    }

    /// <summary>
    /// Converts a point from rotated space back to unrotated space.
    /// </summary>
    private Point Unrotate(Point p)
    {
        return p.Rotate(-Rotation);
    }

    /// <summary>
    /// Places each item at its offset across the arrangement axis.
    /// </summary>
    private void ApplyOffsets(ArrangeItem[] parents)
    {
        foreach (ArrangeItem parent in parents)
        {
            Point point = GetRotatedLocation(parent);
            double errorY = parent.DeltaY;
            if (!IsInverted)
            {
                errorY *= -1;
            }
            double extraBindSpace = parent.BindToTop ? GetMinimumPaddingSpace(parent) : 0;
            parent.UnforcedDeltaY = extraBindSpace;
            if (!parent.IgnoreForSpacing)
            {
                errorY += extraBindSpace;
                if (IsTree)
                {
                    double offsetFromChild = Offsets.GetOffset(parent);
                    if (!IsInverted)
                    {
                        offsetFromChild *= -1;
                    }
                    errorY += offsetFromChild;
                }
            }
            point.X = errorY;
            parent.Location = Unrotate(point);
        }
    }

    /// <summary>
    /// Gets Y value for shape in rotated space, including its extra offset.
    /// </summary>
    private double GetPointY(ArrangeItem shape)
    {
        Point point = GetRotatedLocation(shape);
        double result = point.Y;
        if (!shape.IgnoreForSpacing && shape.UnforcedDeltaY != 0)
        {
            result += GetAxisLength(shape.UnforcedDeltaY);
        }
        return result;
    }

    /// <summary>
    /// Gets the point with Y.
    /// </summary>
    /// <param name="shape">The shape.</param>
    /// <param name="y">The y.</param>
    /// <returns></returns>
    private Point GetPointWithY(ArrangeItem shape, double y)
    {
        Point point = GetRotatedLocation(shape);
        point.Y = y;
        if (!shape.IgnoreForSpacing && shape.UnforcedDeltaY != 0)
        {
            point.Y -= GetAxisLength(shape.UnforcedDeltaY);
        }
        return Unrotate(point);
    }

    /// <summary>
    /// Gets the location an item should take relative to its previous item.
    /// </summary>
    private Point GetTargetLocation(ArrangeItem parentShape, ArrangeItem previousShape, bool isAscending, bool useOldOrder)
    {
        if (previousShape == null)
        {
            return parentShape.Location;
        }
        Point point = GetRotatedLocation(parentShape);
        Point other = GetRotatedLocation(previousShape);
        double destinationY;
        if (useOldOrder)
        {
            destinationY = GetMinMaxY(previousShape, parentShape, isAscending);
        }
        else
        {
            destinationY = other.Y;
            if (!previousShape.IgnoreForSpacing && previousShape.UnforcedDeltaY != 0)
            {
                destinationY += GetAxisLength(previousShape.UnforcedDeltaY);
            }
            if (!parentShape.IgnoreForSpacing && parentShape.UnforcedDeltaY != 0)
            {
                destinationY -= GetAxisLength(parentShape.UnforcedDeltaY);
            }
            destinationY += parentShape.VerticalRequirement;
        }
        if (parentShape.VerticalRequirement == 0 && !parentShape.IgnoreForSpacing && !previousShape.IgnoreForSpacing)
        {
            double gap = isAscending ? destinationY - other.Y : other.Y - destinationY;
            if (gap < MinimumSpacing)
            {
                double correction = MinimumSpacing - gap;
                if (!isAscending)
                {
                    correction *= -1;
                }
                destinationY += correction;
            }
        }
        if (point.Y != destinationY)
        {
            point.Y = destinationY;
            return Unrotate(point);
        }
        return parentShape.Location;
    }

    /// <summary>
    /// Gets the Y value in rotated space that the second item must reach to stay clear of the first.
    /// </summary>
    private double GetMinMaxY(ArrangeItem parent1, ArrangeItem parent2, bool setInUpper)
    {
        double destinationY = GetRotatedLocation(parent1).Y;
        double referenceY = GetRotatedLocation(parent2).Y;
        if (setInUpper)
        {
            destinationY += GetAxisLength(parent1.UnforcedDeltaY);
            return System.Math.Max(referenceY, destinationY);
        }
        destinationY -= GetAxisLength(parent2.UnforcedDeltaY);
        return System.Math.Min(referenceY, destinationY);
    }

    /// <summary>
    /// Moves the second item past the first one if it lies on the wrong side of it.
    /// </summary>
    private void PushPast(ArrangeItem upperParent, ArrangeItem lowerParent, bool setInUpperParent)
    {
        Point rotatedLowerBoundsPoint = GetRotatedLocation(lowerParent);
        double currentY = rotatedLowerBoundsPoint.Y;
        double newY = GetMinMaxY(upperParent, lowerParent, setInUpperParent);
        if ((setInUpperParent && newY > currentY) || (!setInUpperParent && newY < currentY))
        {
            rotatedLowerBoundsPoint.Y = newY;
            lowerParent.Location = Unrotate(rotatedLowerBoundsPoint);
        }
    }

    /// <summary>
    /// Gets the length along the arrangement axis that corresponds to the given offset.
    /// </summary>
    private double GetAxisLength(double value)
    {
        double angle = Rotation;
        if (angle.IsEqualToAny(new double[] { 0, 180, 90, 270 }))
        {
            return 0;
        }
        double realAngle = IsReversed ? Rotation - 90 : Rotation;
        double asReal = System.Math.PI * realAngle / 180.0;
        Vector pxToMove = new Vector(_primaryDirection.X * value, _primaryDirection.Y * value).Round(9);
        double result = IsReversed ? pxToMove.X : pxToMove.Y;
        return result / System.Math.Cos(asReal);
    }

    /// <summary>
    /// Gets the overall parent spread.
    /// </summary>
    /// <returns></returns>
    private double GetOverallParentSpread(ArrangeItem[] parents)
    {
        Point bounds = GetRotatedLocation(parents.Last());
        return bounds.Y - GetRotatedLocation(parents.First()).Y;
    }

    /// <summary>
    /// Moves the items one after another to the nearest spot where they do not overlap.
    /// </summary>
    /// <param name="parents">The items.</param>
    /// <param name="alreadyStackedShapes">The items already placed.</param>
    /// <param name="allShapes">All shapes.</param>
    /// <param name="setInUpperParent">Whether each item is first placed relative to its previous item.</param>
    /// <param name="useOldOrder">Whether to keep the items' previous order.</param>
    /// <param name="constraintBehaviour">The direction in which items are stacked.</param>
    private void MoveParentsToBestSpot(ArrangeItem[] parents, IEnumerable<ArrangeItem> alreadyStackedShapes, IEnumerable<Polygon> allShapes, bool setInUpperParent = true, bool useOldOrder = false, ArrangeMode constraintBehaviour = ArrangeMode.Ascending)
    {
        bool ascending = constraintBehaviour == ArrangeMode.Ascending;
        List<Polygon> alreadyOccupied = new List<Polygon>();
        Dictionary<Polygon, ArrangeItem> shapeDict = new Dictionary<Polygon, ArrangeItem>();
        if (alreadyStackedShapes != null)
        {
            foreach (ArrangeItem ip in alreadyStackedShapes)
            {
                Polygon[] sd = ip.GetAssociatedPolygons().Select(x => x.GetInflatedPolygon(_minimumPadding / 2.0, true).GetTranslatedPolygon(ip.Location.ToVector(), true)).ToArray();
                foreach (Polygon p in sd)
                {
                    shapeDict[p] = ip;
                }
                alreadyOccupied.AddRange(sd);
            }
        }
        using (new PositionSnapshot(this, useOldOrder ? parents : null, ascending))
        {
            for (int index = 0; index < parents.Length; index++)
            {
                ArrangeItem parent = parents[index];
                Polygon[] outlines = parent.GetAssociatedPolygons().Select(polygon => polygon.GetInflatedPolygon(_minimumPadding / 2.0, true)).ToArray();
                if (setInUpperParent)
                {
                    parent.Anchor = null;
                    parent.Location = GetTargetLocation(parent, ((IList<ArrangeItem>)parents).GetPreviousOrDefault(index), ascending, useOldOrder);
                    Polygon[] touched;
                    Vector movement = FindFreeOffset(
                        outlines,
                        new KeyValuePair<IEnumerable<Polygon>, IEnumerable<LinkOffset>>(alreadyOccupied, new LinkOffset[] { new LinkOffset(_secondaryDirection, ascending) }),
                        new KeyValuePair<IEnumerable<Polygon>, IEnumerable<LinkOffset>>(allShapes, parentDirections),
                        out touched,
                        parent.Location.ToVector());
                    if (OperationContext.IsCancelled)
                    {
                        return;
                    }
                    if (movement.Length > 0)
                    {
                        parent.Location += movement;
                        Polygon lastTouched = touched.LastOrDefault(alreadyOccupied.Contains);
                        if (lastTouched != null)
                        {
                            parent.Anchor = shapeDict[lastTouched];
                        }
                    }
                }
                else if (OverlapsAny(allShapes, outlines, parent.Location.ToVector()))
                {
                    setInUpperParent = true;
                    index--;
                    continue;
                }
                if (OperationContext.IsCancelled)
                {
                    return;
                }
                outlines = outlines.Select(polygon => polygon.GetTranslatedPolygon(parent.Location.ToVector(), true)).ToArray();
                alreadyOccupied.AddRange(outlines);
                outlines.ForEach(polygon => shapeDict.Add(polygon, parent));
            }
        }
    }

    /// <summary>
    /// Moves the items to free positions and, if required, spreads them evenly over the given extent.
    /// </summary>
    /// <param name="parents">The items.</param>
    /// <param name="padded">The padded shapes.</param>
    /// <param name="x">The extent to spread the items over.</param>
    private double FindEqualSpacing(ArrangeItem[] parents, IEnumerable<Polygon> padded, double x)
    {
        ArrangeItem shape = parents.First();
        double y = GetPointY(shape);
        double best = x;
        MoveParentsToBestSpot(parents, null, padded, true, false, ArrangeMode.Ascending);
        if (OperationContext.IsCancelled)
        {
            return best;
        }
        double height = GetOverallParentSpread(parents);
        if (SpreadEvenly && height != best)
        {
            double gap = best - height;
            y += gap / 2.0;
            shape.Location = GetPointWithY(shape, y);
            MoveParentsToBestSpot(parents, null, padded, true, false, ArrangeMode.Ascending);
        }
        return GetOverallParentSpread(parents);
    }
    #endregion private methods

    #region static methods

    /// <summary>
    /// Finds the offset by which the shapes must move so that they no longer overlap the shapes of either group.
    /// </summary>
    private static Vector FindFreeOffset(IEnumerable<Polygon> shapes, KeyValuePair<IEnumerable<Polygon>, IEnumerable<LinkOffset>> stacked, KeyValuePair<IEnumerable<Polygon>, IEnumerable<LinkOffset>> others, out Polygon[] touched, Vector start)
    {
        Vector committed = new Vector(0, 0) + start;
        Vector pending = new Vector(0, 0);
        touched = null;
        List<Polygon> allEffectedShapes = new List<Polygon>();
        KeyValuePair<IEnumerable<Polygon>, IEnumerable<LinkOffset>>[] groups = new KeyValuePair<IEnumerable<Polygon>, IEnumerable<LinkOffset>>[] { stacked, others };
        for (int index = 0; index < groups.Length; index++)
        {
            KeyValuePair<IEnumerable<Polygon>, IEnumerable<LinkOffset>> group = groups[index];
            IEnumerable<Polygon> obstacles = group.Key;
            if (obstacles == null)
            {
                continue;
            }
            IEnumerable<LinkOffset> directions = group.Value;
            bool moved = false;
            Vector offset = committed + pending;
            foreach (Polygon shape in shapes)
            {
                Rect bounds = shape.GetBounds().GetTranslated(offset);
                foreach (Polygon obstacle in obstacles)
                {
                    if (obstacle.GetBounds().IntersectsWith(bounds))
                    {
                        Polygon movedShape = shape.GetTranslatedPolygon(offset, true);
                        Vector separation = OverlapResolver.GetSeparation(movedShape, obstacle, directions);
                        if (OperationContext.IsCancelled)
                        {
                            return offset;
                        }
                        if (separation.Length > 0)
                        {
                            if (Equals(group, stacked))
                            {
                                committed = committed + separation;
                                pending = new Vector(0, 0);
                            }
                            else
                            {
                                pending = pending + separation;
                            }
                            allEffectedShapes.Add(obstacle);
                            index = -1;
                            moved = true;
                        }
                        if (moved)
                        {
                            break;
                        }
                    }
                }
                if (moved)
                {
                    break;
                }
            }
        }
        touched = allEffectedShapes.ToArray();
        return committed + pending - start;
    }

    /// <summary>
    /// Determines whether any of the shapes, moved by the given offset, overlaps any of the obstacles.
    /// </summary>
    private static bool OverlapsAny(IEnumerable<Polygon> obstacles, IEnumerable<Polygon> shapes, Vector offset)
    {
        foreach (Polygon shape in shapes)
        {
            Rect bounds = shape.GetBounds().GetTranslated(offset);
            foreach (Polygon obstacle in obstacles)
            {
                if (!bounds.IntersectsWith(obstacle.GetBounds()))
                {
                    continue;
                }
                if (OperationContext.IsCancelled)
                {
                    return false;
                }
                Polygon movedShape = shape.GetTranslatedPolygon(offset, true);
                if (WpfGeometry.DoPolygonsOverlap(obstacle, movedShape))
                {
                    return true;
                }
            }
        }
        return false;
    }
    #endregion static methods

    #region nested types

    /// <summary>
    /// Records the items' locations and anchors and, when disposed, restores unchanged anchors and updates the spacing requirements.
    /// </summary>
    private class PositionSnapshot : IDisposable
    {
        private PolygonArranger _arranger;
        private bool _ascending;
        private Dictionary<ArrangeItem, Point> _locations;
        private Dictionary<ArrangeItem, ArrangeItem> _anchors;
        private ArrangeItem[] _items;

        public PositionSnapshot(PolygonArranger arranger, ArrangeItem[] items, bool ascending)
        {
            _arranger = arranger;
            _items = items != null ? items : new ArrangeItem[0];
            _ascending = ascending;
            _locations = new Dictionary<ArrangeItem, Point>();
            _anchors = new Dictionary<ArrangeItem, ArrangeItem>();
            foreach (ArrangeItem item in _items)
            {
                _locations[item] = item.Location;
                _anchors[item] = item.Anchor;
                if (item.Anchor != null && !_locations.ContainsKey(item.Anchor))
                {
                    _locations[item.Anchor] = item.Anchor.Location;
                }
            }
        }

        public void Dispose()
        {
            foreach (ArrangeItem item in _items)
            {
                if (item.Anchor != null)
                {
                    continue;
                }
                if (!item.IgnoreForSpacing && _anchors.ContainsKey(item) && _anchors[item] != null && !_anchors[item].IgnoreForSpacing && _locations[item] == item.Location && _locations[_anchors[item]] == _anchors[item].Location)
                {
                    item.Anchor = _anchors[item];
                }
            }
            for (int index = 0; index < _items.Length; index++)
            {
                ArrangeItem item = _items[index];
                if (item.Anchor != null)
                {
                    item.VerticalRequirement = 0;
                    continue;
                }
                Point location = _arranger.GetRotatedLocation(item);
                if (_ascending && index > 0)
                {
                    Point previous = _arranger.GetRotatedLocation(_items[index - 1]);
                    item.VerticalRequirement = location.Y - previous.Y;
                }
                else if (!_ascending && index + 1 < _items.Length)
                {
                    Point next = _arranger.GetRotatedLocation(_items[index + 1]);
                    item.VerticalRequirement = location.Y - next.Y;
                }
                if (_arranger.MinimumSpacing == 0 || item.IgnoreForSpacing)
                {
                    continue;
                }
                if (item.VerticalRequirement == _arranger.MinimumSpacing)
                {
                    item.VerticalRequirement = 0;
                }
            }
        }
    }

    private enum ArrangeMode
    {
        Ascending = 0,
        Descending = 1,
    }

    #endregion nested types
}
