/*
 * Stores a color as four unrestricted floats (alpha 0–1, hue in degrees, saturation and value 0–1)
 * and converts them to and from WPF Color through the linear scRGB channels, so a round trip stays
 * in one color space. The constructors and static From* factories come in two families: float
 * components stored as given, and byte/int components that go through the percent and byte
 * property setters to be scaled and clamped. Clamping and hue wrapping happen only when reading,
 * in the byte/percent getters and in ToColor, so out-of-range stored values survive until
 * converted. Equality and hashing read the same four stored floats.
 */
using System;
using Artefact;
using System.Windows.Media;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// A mutable value type: copies are independent, so setting a property on a copy never changes
    /// the original.
    /// </summary>
    public struct HSVColor
    {
        /// <summary>
        /// An HSV Color representing Transparent
        /// </summary>
        public static readonly HSVColor Transparent = new HSVColor();
        /// <summary>
        /// An HSV Color representing Black
        /// </summary>
        public static readonly HSVColor Black = new HSVColor( 1, 0, 0, 0 );
        /// <summary>
        /// An HSV Color representing White
        /// </summary>
        public static readonly HSVColor White = new HSVColor( 1, 0, 0, 1 );

        /// <summary>
        /// Initializes a new HSV color with Full Alpha.
        /// </summary>
        /// <param name="h">Hue.  Range = 0 to 360 (degrees)</param>
        /// <param name="s">Saturation.  Range = 0 to 1</param>
        /// <param name="v">Value.  Range = 0 to 1</param>
        public HSVColor( float h, float s, float v )
            : this( 1, h, s, v )
        {
        }

        /// <summary>
        /// Initializes a new HSV color.
        /// </summary>
        /// <param name="a">Alpha.  Range = 0 to 1</param>
        /// <param name="h">Hue.  Range = 0 to 360 (degrees)</param>
        /// <param name="s">Saturation.  Range = 0 to 1</param>
        /// <param name="v">Value.  Range = 0 to 1</param>
        public HSVColor( float a, float h, float s, float v )
            : this()
        {
            // The this() initializer zeroes the struct first; C# of this era rejects assigning
            // auto-properties in a struct constructor until every field is definitely assigned.
            Alpha = a;
            Hue = h;
            Saturation = s;
            Value = v;
        }

        /// <summary>
        /// Initializes a new HSV color with Full Alpha.
        /// </summary>
        /// <param name="h">Hue.  Range = 0 to 360 (degrees)</param>
        /// <param name="s">Saturation.  Range = 0 to 100</param>
        /// <param name="v">Value.  Range = 0 to 100</param>
        public HSVColor( int h, byte s, byte v )
            : this( 255, h, s, v )
        {
        }

        /// <summary>
        /// Initializes a new HSV color.
        /// </summary>
        /// <param name="a">Alpha.  Range = 0 to 255</param>
        /// <param name="h">Hue.  Range = 0 to 360 (degrees)</param>
        /// <param name="s">Saturation.  Range = 0 to 100</param>
        /// <param name="v">Value.  Range = 0 to 100</param>
        public HSVColor( byte a, int h, byte s, byte v )
            : this()
        {
            // Each value passes through its property setter, so alpha is divided by 255,
            // saturation and value above 100 are cut to 100 and scaled to 0–1, and hue is stored
            // unwrapped.
            AlphaByte = a;
            HueDegrees = h;
            SaturationPercent = s;
            ValuePercent = v;
        }

        /// <summary>
        /// Gets or sets the Alpha value.
        /// </summary>
        /// <value>The Alpha value.  Range = 0 to 1</value>
        public float Alpha { get; set; }

        /// <summary>
        /// Gets or sets the Hue value. 
        /// </summary>
        /// <value>The Hue value.  Range = 0 to 360 (degrees)</value>
        public float Hue { get; set; }

        /// <summary>
        /// Gets or sets the Saturation value. 
        /// </summary>
        /// <value>The Saturation value.  Range = 0 to 1 </value>
        public float Saturation { get; set; }

        /// <summary>
        /// Gets or sets the Value value. 
        /// </summary>
        /// <value>The Value value.  Range = 0 to 1 </value>
        public float Value { get; set; }

        /// <summary>
        /// Gets the Alpha value rounded to the nearest integer.
        /// </summary>
        /// <value>The Alpha value.  Range = 0 to 255</value>
        public byte AlphaByte
        {
            get
            {
                if( Alpha < 0 )
                    return 0;
                else if( Alpha > 1 )
                    return 255;
                // Math.Round uses banker's rounding here, so a half-way product such as 127.5
                // rounds to the even 128 and 0.5 rounds to 0.
                return (byte)Math.Round( 255f * Alpha );
            }
            set
            {
                // Example: 128 gives Alpha of about 0.502, and 255 gives exactly 1.
                Alpha = value / 255f;
            }
        }

        /// <summary>
        /// Gets the Hue value rounded to the nearest integer.  
        /// The value is normalized to the range 0 to 360.
        /// </summary>
        /// <value>The Hue value.  Range = 0 to 360</value>
        public int HueDegrees
        {
            get
            {
                // Wraps any hue into [0, 360) before rounding: -30 gives -30 - (-1 × 360) = 330,
                // and 725 gives 725 - 720 = 5; a hue of 359.6 still rounds up to 360.
                double h = Hue - Math.Floor( Hue / 360 ) * 360;
                return (int)Math.Round( h );
            }
            set
            {
                // Stored raw with no wrapping; the getter and ToColor normalize on read.
                Hue = value;
            }
        }

        /// <summary>
        /// Gets the Saturation value rounded to the nearest integer.
        /// </summary>
        /// <value>The Saturation value.  Range = 0 to 100</value>
        public byte SaturationPercent
        {
            get
            {
                if( Saturation < 0 )
                    return 0;
                else if( Saturation > 1 )
                    return 100;
                // Example: Saturation 0.125 gives 12.5, which banker's rounding turns into 12.
                return (byte)Math.Round( 100f * Saturation );
            }
            set
            {
                byte s = value;
                // A byte can reach 255, so input above 100 is held at 100, e.g. 150 becomes
                // Saturation 1.0.
                if( s > 100 )
                    s = 100;
                Saturation = s / 100f;
            }
        }

        /// <summary>
        /// Gets the Value value rounded to the nearest integer.
        /// </summary>
        /// <value>The Value value.  Range = 0 to 100</value>
        public byte ValuePercent
        {
            get
            {
                if( Value < 0 )
                    return 0;
                else if( Value > 1 )
                    return 100;
                // Same scaling as SaturationPercent: Value 0.5 reads back as 50.
                return (byte)Math.Round( 100f * Value );
            }
            set
            {
                byte v = value;
                // Holds input above 100 at 100, as the SaturationPercent setter does.
                if( v > 100 )
                    v = 100;
                Value = v / 100f;
            }
        }

        /// <summary>
        /// A new RGB Color that represents the current HSV values
        /// </summary>
        /// <returns>A new RGB Color that represents the current HSV values</returns>
        public Color ToColor()
        {
            float r, g, b;
            // The stored floats carry no range limits, so alpha, saturation and value are clamped
            // into 0–1 here before building the color.
            float a = Alpha < 0 ? 0 : ( Alpha > 1 ? 1 : Alpha );
            // C# % keeps the sign of the dividend, so -30 % 360 is -30; the next step adds 360 to
            // reach 330.
            float h = Hue % 360;
            if( h < 0 )
                h += 360;
            float s = Saturation < 0 ? 0 : ( Saturation > 1 ? 1 : Saturation );
            float v = Value < 0 ? 0 : ( Value > 1 ? 1 : Value );

            // With zero saturation every channel equals v, so hue has no effect and the sector
            // math is skipped.
            if( s == 0 ) //achromatic (grey)
            {
                r = g = b = v;
                return Color.FromScRgb( a, r, g, b );
            }

            // Each 60-degree sector has one channel at v and one at the minimum x, with the third
            // moving between them.
            float h2 = h / 60; //sector 0 to 5
            int i = (int)Math.Floor( h2 );
            float f = h2 - i; //fractional part of h
            // x is the lowest channel; y falls from v to x across a sector as f grows, and z rises
            // from x to v.
            float x = v * ( 1 - s );
            float y = v * ( 1 - s * f );
            float z = v * ( 1 - s * ( 1 - f ) );

            // Example: hue 90, s 1, v 1 gives h2 1.5, i 1, f 0.5, so x 0, y 0.5, z 0.5, and case 1
            // yields r 0.5, g 1, b 0.
            switch( i )
            {
                case 0:
                    r = v;
                    g = z;
                    b = x;
                    break;
                case 1:
                    r = y;
                    g = v;
                    b = x;
                    break;
                case 2:
                    r = x;
                    g = v;
                    b = z;
                    break;
                case 3:
                    r = x;
                    g = y;
                    b = v;
                    break;
                case 4:
                    r = z;
                    g = x;
                    b = v;
                    break;
                case 5:
                    r = v;
                    g = x;
                    b = y;
                    break;
                // Any sector number outside 0–5 produces opaque-or-translucent black rather than
                // an exception.
                default:
                    r = g = b = 0;
                    break;
            }
            // The channels are linear scRGB, so a channel of 0.5 does not become sRGB byte 128 in
            // the resulting Color.
            return Color.FromScRgb( a, r, g, b );
        }
        /// <summary>
        /// Creates a new <see cref="T:MineTro.Wpf.Controls.HSVColor"/> with Full Alpha.
        /// </summary>
        /// <param name="h">Hue.  Range = 0 to 360 (degrees)</param>
        /// <param name="s">Saturation.  Range = 0 to 1</param>
        /// <param name="v">Value.  Range = 0 to 1</param>
        public static HSVColor FromHsv( float h, float s, float v )
        {
            // The literal 1 with float arguments selects the float overload, giving Alpha 1.0.
            return FromAhsv( 1, h, s, v );
        }

        /// <summary>
        /// Creates a new <see cref="T:MineTro.Wpf.Controls.HSVColor"/>.
        /// </summary>
        /// <param name="a">Alpha.  Range = 0 to 1</param>
        /// <param name="h">Hue.  Range = 0 to 360 (degrees)</param>
        /// <param name="s">Saturation.  Range = 0 to 1</param>
        /// <param name="v">Value.  Range = 0 to 1</param>
        public static HSVColor FromAhsv( float a, float h, float s, float v )
        {
            return new HSVColor( a, h, s, v );
        }

        /// <summary>
        /// Creates a new <see cref="T:MineTro.Wpf.Controls.HSVColor"/> with Full Alpha.
        /// </summary>
        /// <param name="h">Hue.  Range = 0 to 360 (degrees)</param>
        /// <param name="s">Saturation.  Range = 0 to 100</param>
        /// <param name="v">Value.  Range = 0 to 100</param>
        public static HSVColor FromHsv( int h, byte s, byte v )
        {
            // The constant 255 fits a byte, so the byte/percent overload is chosen and alpha
            // becomes 255 / 255 = 1.
            return FromAhsv( 255, h, s, v );
        }

        /// <summary>
        /// Creates a new <see cref="T:MineTro.Wpf.Controls.HSVColor"/>.
        /// </summary>
        /// <param name="a">Alpha.  Range = 0 to 255</param>
        /// <param name="h">Hue.  Range = 0 to 360 (degrees)</param>
        /// <param name="s">Saturation.  Range = 0 to 100</param>
        /// <param name="v">Value.  Range = 0 to 100</param>
        public static HSVColor FromAhsv( byte a, int h, byte s, byte v )
        {
            return new HSVColor( a, h, s, v );
        }
        /// <summary>
        /// Converts an RGB color to an HSV Color.
        /// </summary>
        /// <param name="color">The RGB color to convert</param>
        /// <returns>A new HSV Color</returns>
        public static HSVColor FromColor( Color color )
        {           
            // Reads the linear scRGB floats, the same space ToColor writes, so converting back and
            // forth uses one scale.
            float r = color.ScR;
            float g = color.ScG;
            float b = color.ScB;
            float a = color.ScA;
            float max = Math.Max( Math.Max( r, g ), b ),
                  min = Math.Min( Math.Min( r, g ), b ),
                  delta = max - min,
                  s,
                  h;

            float v = max;
            // Black (max 0) and every grey (delta 0) get hue 0 and saturation 0, so a grey's
            // original hue is lost on a round trip, e.g. hue 200 with saturation 0 comes back as
            // hue 0.
            if( ( max == 0 ) || ( delta == 0 ) )
            {
                // R, G, and B must be identical (Saturation=0).
                h = 0;
                s = 0;
            }
            else
            {
                // max is above zero on this branch, so the division is defined.
                s = delta / max;

                // Ties go to the earlier test: r 1, g 1, b 0 takes this branch and gives (1 - 0) /
                // 1 = 1, or 60 degrees.
                if( r == max )
                {
                    h = ( g - b ) / delta;
                }
                else if( g == max )
                {
                    h = 2 + ( b - r ) / delta;
                }
                else // max == b
                {
                    // Example: pure blue (0, 0, 1) gives 4 + 0 = 4, which becomes 240 degrees.
                    h = 4 + ( r - g ) / delta;
                }
            }
            h *= 60;
            // Only the red branch can go negative: r 1, g 0, b 0.5 gives -0.5, then -30, then 330.
            if( h < 0 )
            {
                h += 360; // Hue is measured in degrees.
            }

            // All four arguments are floats, so the float factory stores them unscaled, with alpha
            // taken from ScA.
            return FromAhsv( a, h, s, v );
        }

        /// <summary>
        /// Converts an HSV Color to a RGB Color.
        /// </summary>
        /// <param name="color">The HSV Color to convert</param>
        /// <returns>An RGB Color</returns>
        public static implicit operator Color( HSVColor color )
        {
            // Implicit, so an HSVColor can be passed wherever a Color is expected; out-of-range
            // components are clamped by ToColor along the way.
            return color.ToColor();
        }

        /// <summary>
        /// Converts an RGB color to an HSV Color.
        /// </summary>
        /// <param name="color">The RGB color to convert</param>
        /// <returns>A new HSV Color</returns>
        public static implicit operator HSVColor( Color color )
        {
            // Assigning a Color to an HSVColor runs FromColor, so greys arrive with hue 0.
            return FromColor( color );
        }

        /// <summary>
        /// Returns a string with the alpha, hue, saturation and value of this instance.
        /// </summary>
        /// <returns> A <see cref="T:System.String"/> describing the color values</returns>
        public override string ToString()
        {
            // The format text comes from AcqResources._ and is filled with Alpha, Hue, Saturation
            // and Value in that order, as raw floats.
            return string.Format( AcqResources._( "68839", "Rz8HskKO6uOCl+FTTJPFVaKz0Vz0NlpaOVkw9SIlB3A6ZA==" ), Alpha, Hue, Saturation, Value );
        }

        /// <summary>
        /// Indicates whether the current object is equal to another HSV Color
        /// </summary>
        /// <param name="c1"> A <see cref="T:MineTro.Wpf.Controls.HSVColor"/> to compare </param>
        /// <param name="c2"> A <see cref="T:MineTro.Wpf.Controls.HSVColor"/> to compare </param>
        /// <returns> true if the current object is equal to the <paramref name="c1"/> 
        /// parameter; otherwise, false. </returns>
        public static bool operator ==( HSVColor c1, HSVColor c2 )
        {
            // Exact float comparison: colors that read back as the same bytes and percents can
            // still be unequal, and a NaN component makes a color unequal even to itself.
            return c1.Hue == c2.Hue &&
                   c1.Saturation == c2.Saturation &&
                   c1.Value == c2.Value &&
                   c1.Alpha == c2.Alpha;
        }

        /// <summary>
        /// Indicates whether the current object is not equal to another HSV Color
        /// </summary>
        /// <param name="lhs"> A <see cref="T:MineTro.Wpf.Controls.HSVColor"/> to compare </param>
        /// <param name="rhs"> A <see cref="T:MineTro.Wpf.Controls.HSVColor"/> to compare </param>
        /// <returns> true if the current object is not equal to the <paramref name="rhs"/> 
        /// parameter; otherwise, false. </returns>
        public static bool operator !=( HSVColor lhs, HSVColor rhs )
        {
            return !( lhs == rhs );
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:MineTro.Wpf.Controls.HSVColor"/>.
        /// </summary>
        /// <param name="obj"> A <see cref="T:System.Object"/> to compare </param>
        /// <returns> true if the specified <see cref="T:System.Object"/> is equal to the current 
        /// <see cref="T:MineTro.Wpf.Controls.HSVColor"/>; otherwise, false. </returns>
        public override bool Equals( Object obj )
        {
            // A null or a value of any other type gives false; a boxed HSVColor is unboxed and
            // compared with ==.
            return obj is HSVColor && this == (HSVColor)obj;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:GetHashCode"/> is suitable 
        /// for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns> A 32-bit signed integer hash code. </returns>
        public override int GetHashCode()
        {
            // Only the integer part of the hue term is kept; equal colors have identical floats,
            // so they always produce the same hash.
            int h = (int)( Hue - 360 * Math.Ceiling( Hue / 360 ) );
            // Packs the hue term into the low bits, saturation percent from bit 9, value percent
            // from bit 16 and alpha byte from bit 23; the ranges can overlap, so distinct colors
            // may share a hash.
            return h + ( SaturationPercent << 9 ) + ( ValuePercent << 16 ) + ( AlphaByte << 23 );
        }
    }
}
