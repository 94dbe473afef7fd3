/*
 * Numeric range that widens to cover added values and becomes a NaN interval once a NaN reaches
 * it. After that, Add leaves it unchanged, and every containment, intersection or union involving
 * it yields false or NaN.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using System.Windows;

namespace MineTro.Utils
{
    /// <summary>
    /// Double precision interval with NaN support. 
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Min={Min}, Max={Max}, Length={Length}")]
    public struct Interval
    {
        /// <summary>
        /// Returned by Intersection when the ranges do not overlap.
        /// </summary>
        public static readonly Interval NaN = new Interval (double.NaN);

        double _minProperty;
        /// <summary>
        /// Only the Min setter assigns this, so a NaN Min marks the whole interval as NaN.
        /// </summary>
        bool isNaNProperty;

        double _maxProperty;

        public Interval (double value)
            : this()
        {
            this.Min = this.Max = value;
        }

        /// <summary>
        /// Bounds may come in either order: for (5, 2) the chained constructor sets both bounds to
        /// 5, then Add(2) lowers Min, giving [2, 5].
        /// </summary>
        public Interval (double min, double max)
            : this(min)
        {
            Add(max);
        }

        /// <summary>
        /// Gets or sets the minimum value of the interval.
        /// </summary>
        public double Min {
            get {
                return _minProperty;
            }
            set {
                _minProperty = value;
                isNaNProperty = double.IsNaN(value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum value of the interval.
        /// </summary>
        public double Max {
            get {
                return _maxProperty;
            }
            private set {
                _maxProperty = value;
            }
        }

        public bool IsNaN {
            get {
                return isNaNProperty;
            }
        }

        /// <summary>
        /// Determines whether the specified value is contained in this interval.
        /// </summary>
        /// <param name="d">The value.</param>
        /// <returns>True, if value is in this interval.</returns>
        public bool Contains (double d)
        {
            // Both ends are inclusive, and a NaN argument is never contained because NaN fails
            // every comparison.
            if (!IsNaN && d >= Min) {
                return d <= Max;
            }
            return false;
        }

        /// <summary>
        /// Gets length of interval.
        /// </summary>
        /// <returns>Length of interval, or NaN, if interval is NaN type.</returns>
        public double Length {
            get {
                if (IsNaN) {
                    return double.NaN;
                }
                return Max - Min;
            }
        }

        /// <summary>
        /// Add and change interval values if value is out of Min, Max range
        /// </summary>
        /// <param name="value"></param>
        public void Add (double value)
        {
            // A NaN interval absorbs all later values, so no Add restores real bounds.
            if (IsNaN) {
                return;
            }

            // Assigning NaN to Min is what flips IsNaN for the whole interval.
            if (double.IsNaN(value)) {
                Max = value;
                Min = value;
            } else {
                // At most one bound moves per value: for [2, 5], Add(1) gives [1, 5], Add(7) gives
                // [2, 7], and Add(3) changes nothing.
                if (value < Min) {
                    Min = value;
                } else if (value > Max) {
                    Max = value;
                }
            }
        }

        /// <summary>
        /// Determines whether the specified interval intersects with this interval.
        /// </summary>
        /// <param name="other">The other interval.</param>
        /// <returns>
        /// True, if intervals are intersected.
        /// </returns>
        public bool Intersects (Interval other)
        {
            // The comparisons are strict, so ranges that only touch, such as [0, 1] and [1, 2],
            // return false. A NaN interval on either side also returns false.
            if (!IsNaN && !other.IsNaN) {
                if (other.Max > Min) {
                    return other.Min < Max;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Gets the union of this interval with another interval.
        /// </summary>
        /// <param name="other">The other interval.</param>
        /// <returns>Union of intervals.</returns>
        public Interval Union (Interval other)
        {
            // Copies this interval and widens the copy by the other's bounds. A NaN on either side
            // makes the result NaN, through the copy or through Add.
            Interval result = new Interval(Min, Max);
            result.Add(other.Min);
            result.Add(other.Max);
            return result;
        }

        /// <summary>
        /// Gets the intersection of this interval with another interval.
        /// </summary>
        /// <param name="other">The other interval.</param>
        /// <returns>Intersection of intervals.</returns>
        public Interval Intersection (Interval other)
        {
            // Keeps the larger Min and the smaller Max: [0, 5] with [3, 8] gives min 3 and max 5,
            // so [3, 5].
            if (!IsNaN && !other.IsNaN) {
                double min = other.Min;
                double max = other.Max;
                if (Min > other.Min) {
                    min = Min;
                }
                if (Max < other.Max) {
                    max = Max;
                }
                // Disjoint ranges cross over: [0, 1] with [2, 3] gives min 2 and max 1, so NaN is
                // returned. Touching ends give a single-point interval.
                if (min > max) {
                    return Interval.NaN;
                }
                return new Interval(min, max);
            }
            return Interval.NaN;
        }
    }
}
