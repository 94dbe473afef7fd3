/*
 * Represents a span of unsigned positions as a start and a length, with value equality and a test
 * for shared positions. The end is location plus length and is exclusive. Equals, both operators
 * and GetHashCode all use both fields, so equal ranges hash alike.
 */
using System;

namespace GNUstep.Foundation
{
    [Serializable]
    public struct NSRange : IEquatable<NSRange>
    {
        public uint location;
        public uint length;

        public NSRange(uint loc, uint len)
        {
            this.location = loc;
            this.length = len;
        }

        public bool IsInRange(NSRange range)
        {
            uint top = location + length;
            uint rangeTop = range.location + range.length;

            if ( this == range )
                return true;

            // A partial overlap needs one end strictly past the other's start, so spans that only
            // touch do not count. For example, (2,3) ends at 5 and (5,2) starts at 5, so every
            // test fails and the method returns false.
            if ( (
                rangeTop <= top &&
                rangeTop > location ) ||
                (
                top <= rangeTop &&
                top > range.location ) )
            {
                return true;
            }

            // This test covers one range lying wholly inside the other, including ranges that
            // share an edge.
            if ( ( range.location >= this.location &&
                rangeTop <= top ) ||
                ( location >= range.location
                && top <= rangeTop ) )
            {
                return true;
            }

            return false;
        }

        #region IEquatable<NSRange> Members
        public override bool Equals(object obj)
        {
            return obj is NSRange && Equals((NSRange)obj);
        }
        public bool Equals(NSRange other)
        {
            if ( location == other.location &&
                length == other.length )
                return true;
            return false;
        }
        public override int GetHashCode()
        {
            return (int)(location << 16 ^ length);
        }
        public static bool operator !=(NSRange one, NSRange two)
        {
            return !one.Equals(two);
        }
        public static bool operator ==(NSRange one, NSRange two)
        {
            return one.Equals(two);
        }
        #endregion
    }
}
