/*
 * Holds a fixed list of points that is read at most once into an array, plus a string-keyed
 * property bag. Translated and inflated copies get a cloned bag and, when bounds are already
 * known, bounds derived from them instead of recomputed ones. Passing cache stores the copy, so
 * later calls with the same key return that same instance. Clone shares the point data and both
 * caches with the original.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Collections;

namespace MineTro.Utils
{
    public class Polygon : IEnumerable<Point>, IPropertyBag, ICloneable
    {
        /// <summary>
        /// Null until Points is first read; from then on it holds the materialised points, so a
        /// lazy source sequence is enumerated only once.
        /// </summary>
        private Point[] _points;
        private IEnumerable<Point> _pointsEnum;
        private Dictionary<Vector, Polygon> _translated =
            new Dictionary<Vector, Polygon>();
        private Dictionary<double, Polygon> _inflated =
            new Dictionary<double, Polygon>();
        /// <summary>
        /// Rect.Empty marks the bounds as not yet computed; GetBounds fills them in on demand.
        /// </summary>
        private Rect _bounds = Rect.Empty;
        private Hashtable _propertyBag = new Hashtable();

        private Polygon() { }

        public Polygon(IEnumerable<Point> points)
        {
            if (points == null)
                throw new ArgumentNullException("points");

            Points = points;
        }

        public bool IsEmpty
        {
            get { return Points.IsEmpty(); }
        }

        public IEnumerable<Point> Points
        {
            get
            {
                if (_points == null)
                    _points = _pointsEnum.ToArray();
                return _points;
            }
            private set
            {
                _points = null;
                _pointsEnum = value;
            }
        }

        public Polygon GetTranslatedPolygon(Vector offset, bool cache = false)
        {
            // A cached copy is returned whenever one exists for this exact offset, even when cache
            // is false; the lookup matches the Vector exactly, so offsets that differ only by
            // rounding miss.
            if (!_translated.ContainsKey(offset))
            {
                var translated = new Polygon(Points.Translate(offset));
                // The bag clone is shallow: the copy can add or replace keys without touching this
                // polygon, but the stored objects are shared.
                translated._propertyBag = (Hashtable)_propertyBag.Clone();
                if (!_bounds.IsEmpty)
                    translated._bounds = _bounds.GetTranslated(offset);
                if (cache)
                    _translated[offset] = translated;
                return translated;
            }
            return _translated[offset];
        }

        public Polygon GetInflatedPolygon(double amount)
        {
            return GetInflatedPolygon(amount, false);
        }

        public Polygon GetInflatedPolygon(double amount, bool cache)
        {
            if (!_inflated.ContainsKey(amount))
            {
                var inflated = new Polygon
                    (WpfGeometry.InflatePolygon(this, amount));
                inflated._propertyBag = (Hashtable)_propertyBag.Clone();
                if (!_bounds.IsEmpty)
                    inflated._bounds = _bounds.GetInflated(amount);
                if (cache)
                    _inflated[amount] = inflated;
                return inflated;
            }
            return _inflated[amount];
        }

        public Rect GetBounds()
        {
            // Computed once and then reused, since the points are only set in the constructor.
            if (_bounds.IsEmpty)
                _bounds = WpfGeometry.GetBounds(Points);
            return _bounds;
        }

        public IEnumerator<Point> GetEnumerator()
        {
            return Points.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public object GetValue(string key)
        {
            if (!_propertyBag.ContainsKey(key))
                return null;
            return _propertyBag[key];
        }

        public void SetValue(string key, object value)
        {
            _propertyBag[key] = value;
        }

        /// <summary>
        /// Because the caches are the same dictionaries, a copy cached through the clone is also
        /// returned by the original, and the reverse.
        /// </summary>
        public object Clone()
        {
            // Intentionally don't deep clone the bag, since properties
            // can be things like the one that is storing the Attribute item.
            return new Polygon
            {
                _points = _points,
                _pointsEnum = _pointsEnum,
                _bounds = _bounds,
                _propertyBag = (Hashtable)_propertyBag.Clone(),
                _inflated = _inflated,
                _translated = _translated
            };
        }

        public Polygon ClonePolygon()
        {
            return (Polygon)Clone();
        }

        public bool Contains(Point point)
        {
            return WpfGeometry.DoesConvexPolygonContain(this, point);
        }

        public static Polygon FromRect(Rect rect)
        {
            // Intentionally no caching, because Polygon instances
            // are immutable but Rect aren't.
            var points = new[]
            {
                rect.TopLeft,
                rect.TopRight,
                rect.BottomRight,
                rect.BottomLeft
            };
            // Corners run clockwise on screen, where y grows downward: Rect(0,0,10,5) gives (0,0),
            // (10,0), (10,5), (0,5).
            return new Polygon(points);
        }
    }
}
