namespace MineTro.Utils.Drawing
{
    using System;
    using System.Linq;

    public static class ColorspaceConvertor
    {
        #region HSVA to RGBA

        /// <summary>
        /// Converts a <see cref="HsvaColor"/> (using the defined <see cref="HsvScalingMode"/> of the <see cref="HsvaColor"/>) to a RGBA color
        /// <param name="color">The to be converted <see cref="HsvaColor"/> color</param>
        /// <returns>The RGBA color value as System.Drawing.Color</returns>
        /// </summary>
        public static System.Drawing.Color HsvaToColor( HsvaColor color )
        {
            return HsvaToColor(
                color.Hue,
                color.Saturation,
                color.Value,
                color.Alpha,
                color.ScalingMode );
        }

        /// <summary>
        /// Converts a HSVA color ( in the scaling H360:S100:V100 with alpha = 255 ) to a RGBA color
        /// <param name="hue">Hue value on a 0-360 scale for the new color</param>
        /// <param name="saturation">Saturation value on a 0-100 scale for the new color</param>
        /// <param name="value">Value value on a 0-100 scale for the new color</param>
        /// <returns>The RGBA color value as System.Drawing.Color</returns>
        /// </summary>
        public static System.Drawing.Color HsvaToColor( float hue, float saturation, float value )
        {
            return HsvaToColor(
                hue,
                saturation,
                value,
                255 );
        }

        /// <summary>
        /// Converts a HSVA color ( in the scaling H360:S100:V100 ) to a RGBA color
        /// <param name="hue">Hue value on a 0-360 scale for the new color</param>
        /// <param name="saturation">Saturation value on a 0-100 scale for the new color</param>
        /// <param name="value">Value value on a 0-100 scale for the new color</param>
        /// <param name="alpha">The alpha value (0-255)</param>
        /// <returns>The RGBA color value as System.Drawing.Color</returns>
        /// </summary>
        public static System.Drawing.Color HsvaToColor( float hue, float saturation, float value, float alpha )
        {
            return HsvaToColor(
                hue,
                saturation,
                value,
                alpha,
                HsvScalingMode.H360_S100_V100 );
        }

        /// <summary>
        /// Converts a HSVA color to a RGBA color
        /// <param name="hue">Hue value (using the defined <see cref="HsvScalingMode"/>)</param>
        /// <param name="saturation">Saturation value (using the defined <see cref="HsvScalingMode"/>)</param>
        /// <param name="value">Value value (using the defined <see cref="HsvScalingMode"/>)</param>
        /// <param name="alpha">Alpha value (between 0 and 255)</param>
        /// <param name="mode">Scaling mode for the HSV values</param>
        /// <returns>The RGBA color value as System.Drawing.Color</returns>
        /// </summary>
        public static System.Drawing.Color HsvaToColor( float hue, float saturation, float value, float alpha, HsvScalingMode mode )
        {
            double h, s, v;           // Hue (0-360), Saturation and Value (0-1)

            ValidateHsvValues( hue, saturation, value, alpha, mode );

            switch ( mode )
            {
                case HsvScalingMode.H255_S255_V255:
                    // Convert values to scale 0 - 360 as stated by the HSV algorithm description
                    h = hue / 255d * 360d % 360d;
                    s = saturation / 255d;
                    v = value / 255d;
                    break;
                default:
                    h = hue % 360d;
                    s = saturation / 100d;
                    v = value / 100d;
                    break;
            }

            #region HSV to RGB

            double hf = h / 60.0;
            int i = (int) System.Math.Floor( hf );

            double f = hf - i;

            double pv = v * ( 1 - s );
            double qv = v * ( 1 - s * f );
            double tv = v * ( 1 - s * ( 1 - f ) );

            double r, g, b;

            if ( s == 0 )
            {
                // No saturation: a shade of gray
                r = g = b = v;
            }
            else
            {
                switch ( i )
                {
                    case 0: r = v; g = tv; b = pv; break;
                    case 1: r = qv; g = v; b = pv; break;
                    case 2: r = pv; g = v; b = tv; break;
                    case 3: r = pv; g = qv; b = v; break;
                    case 4: r = tv; g = pv; b = v; break;
                    case 5: r = v; g = pv; b = qv; break;
                    // The color is not defined
                    default: r = g = b = 0; break; // Just pretend its black
                }
            }

            #endregion

            return System.Drawing.Color.FromArgb( (int) alpha, (int) ( r * 255.0 ), (int) ( g * 255.0 ), (int) ( b * 255.0 ) );
        }

        /// <summary>
        /// Method to validate the HSV values
        /// <param name="hue">Hue value (using the defined <see cref="HsvScalingMode"/>)</param>
        /// <param name="saturation">Saturation value (using the defined <see cref="HsvScalingMode"/>)</param>
        /// <param name="value">Value value (using the defined <see cref="HsvScalingMode"/>)</param>
        /// <param name="alpha">Alpha value (between 0 and 255)</param>
        /// <param name="mode">Scaling mode for the HSV values</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when one of the HSVA values is out of range</exception>
        /// </summary>
        private static void ValidateHsvValues( float hue, float saturation, float value, float alpha, HsvScalingMode mode )
        {
            string message = "The {0} value must be in the range {1} - {2}";
            if ( alpha < 0 || alpha > 255 ) throw new ArgumentOutOfRangeException( "alpha", String.Format( message, "alpha", 0, 255 ) );
            switch ( mode )
            {
                case HsvScalingMode.H255_S255_V255:
                    if ( hue < 0 || hue > 255 ) throw new ArgumentOutOfRangeException( "hue", String.Format( message, "hue", 0, 255 ) );
                    if ( saturation < 0 || saturation > 255 ) throw new ArgumentOutOfRangeException( "saturation", String.Format( message, "saturation", 0, 255 ) );
                    if ( value < 0 || value > 255 ) throw new ArgumentOutOfRangeException( "value", String.Format( message, "value", 0, 255 ) );
                    break;
                default:
                    if ( hue < 0 || hue > 360 ) throw new ArgumentOutOfRangeException( "hue", String.Format( message, "hue", 0, 360 ) );
                    if ( saturation < 0 || saturation > 100 ) throw new ArgumentOutOfRangeException( "saturation", String.Format( message, "saturation", 0, 100 ) );
                    if ( value < 0 || value > 100 ) throw new ArgumentOutOfRangeException( "value", String.Format( message, "value", 0, 100 ) );
                    break;
            }
        }
        #endregion

        #region RGBA to HSVA

        /// <summary>
        /// Converts a RGBA color to a HSVA color using H360 / S100 / V100 and alpha 255
        /// <param name="color">The color to be converted</param>
        /// <returns>The converted HSVA color</returns>
        /// </summary>
        public static HsvaColor ColorToHsva( System.Drawing.Color color )
        {
            return RgbaToHsva( color.R, color.G, color.B, color.A );
        }

        /// <summary>
        /// Converts a RGB color to a HSVA color while setting alpha to 255 and using H360 / S100 / V100
        /// <param name="red">Red value (0-255)</param>
        /// <param name="green">Green value (0-255)</param>
        /// <param name="blue">Blue value (0-255)</param>
        /// <returns>The converted HSVA color</returns>
        /// </summary>
        public static HsvaColor RgbaToHsva( float red, float green, float blue )
        {
            return RgbaToHsva(
                red,
                green,
                blue,
                255f );
        }

        /// <summary>
        /// Converts a RGBA color to a HSVA color and using H360 / S100 / V100
        /// <param name="red">Red value (0-255)</param>
        /// <param name="green">Green value (0-255)</param>
        /// <param name="blue">Blue value (0-255)</param>
        /// <param name="alpha">Alpha value (0-255)</param>
        /// <returns>The converted HSVA color</returns>
        /// </summary>
        public static HsvaColor RgbaToHsva( float red, float green, float blue, float alpha )
        {
            return RgbaToHsva(
                red,
                green,
                blue,
                alpha,
                HsvScalingMode.H360_S100_V100 );
        }

        public static HsvaColor RgbaToHsva( float red, float green, float blue, float alpha, HsvScalingMode mode )
        {
            double r = red / 255d;
            double g = green / 255d;
            double b = blue / 255d;

            #region RGB to HSV

            double max, min, delta, h, s, v;

            min = System.Math.Min( System.Math.Min( r, g ), b );
            max = System.Math.Max( System.Math.Max( r, g ), b );

            v = max;
            delta = max - min; // For HSV, Min can be zero and delta can have the value of Max

            if ( max == 0.0 || delta == 0.0 )
            {
                // Red, green and blue are equal; the color is a shade of gray
                s = 0;
                h = 0;
            }
            else
            {
                s = delta / max;

                if ( r == max ) // between yellow & magenta
                    h = ( g - b ) / delta;
                else if ( g == max ) // between cyan & yellow
                    h = 2 + ( b - r ) / delta;
                else // between magenta & cyan
                    h = 4 + ( r - g ) / delta;
            }

            h *= 60; // degrees

            if ( h < 0 )
                h += 360;

            #endregion

            switch ( mode )
            {
                case HsvScalingMode.H255_S255_V255:
                    return new HsvaColor(
                        (float) ( h / 360f * 255f ),
                        (float) ( s * 255f ),
                        (float) ( v * 255f ),
                        alpha,
                        HsvScalingMode.H255_S255_V255 );
                default:
                    return new HsvaColor(
                        (float) h,
                        (float) ( s * 100f ),
                        (float) ( v * 100f ),
                        alpha,
                        HsvScalingMode.H360_S100_V100 );
            }
        }

        #endregion
    }
}
