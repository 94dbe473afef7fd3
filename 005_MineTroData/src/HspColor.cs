namespace MineTro.Data
{
    using System;

    /// <summary>
    /// A colour in the HSP model; P is its perceived brightness, from 0 for black to 1 for white.
    /// </summary>
    public struct HspColor
    {
        public double P { get; private set; }

        /// <summary>
        /// Takes red, green and blue between 0 and 1.
        /// </summary>
        public static HspColor FromRGB(float r, float g, float b)
        {
            return new HspColor { P = Math.Sqrt(0.299 * r * r + 0.587 * g * g + 0.114 * b * b) };
        }
    }
}
