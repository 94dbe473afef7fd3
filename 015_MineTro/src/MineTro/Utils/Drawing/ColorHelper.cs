/*
 * Converts colours between System.Drawing and WPF media colours, inverts them, formats and parses
 * hex colour strings, and maps any colour to the closest named colour. Hex formatting and parsing
 * take their format strings and error text from ResourceLoader entries rather than from literals.
 * GetColorName relies on GetNearestKnownColor, so a colour without an exact named match still gets
 * the name of its closest known colour.
 */
using System;
using System.Linq;
using System.Drawing;

namespace MineTro.Utils.Drawing
{
    /// <summary>
    /// Provides helper methods for common actions performed on <see cref="Color"/> objects.
    /// </summary>
    public static class ColorHelper
    {
        #region Fields

        const string html = "#RRGGBB";
        const string fullhtml = "#AARRGGBB";

        #endregion

        #region Methods

        /// <summary>
        /// Returns a Drawing <see cref="Color"/> converted from the Windows Media <see cref="System.Windows.Media.Color"/>.
        /// </summary>
        /// <param name="color">The <see cref="System.Windows.Media.Color"/> to convert.</param>
        /// <returns>Converted <see cref="Color"/>.</returns>
        public static Color ToColor(this System.Windows.Media.Color color)
        {
            // Copies all four channel bytes unchanged, so a round trip through both overloads
            // returns the same ARGB values.
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Returns a Windows Media <see cref="System.Windows.Media.Color"/> converted from the Drawing <see cref="Color"/>.
        /// </summary>
        /// <param name="color">The <see cref="Color"/> to convert.</param>
        /// <returns>Converted <see cref="System.Windows.Media.Color"/>.</returns>
        public static System.Windows.Media.Color ToColor(this Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Returns the inverted color.
        /// </summary>
        /// <param name="color"><see cref="Color"/> to invert.</param>
        /// <returns>Inverted <see cref="Color"/>.</returns>
        public static Color Invert(Color color)
        {
            // The complement is taken on the int-promoted value and truncated back to a byte,
            // which gives 255 minus the channel, e.g. R = 32 becomes 223.
            byte r = (byte)~color.R;
            byte g = (byte)~color.G;
            byte b = (byte)~color.B;
            // This overload takes no alpha, so the result is always fully opaque whatever the
            // input alpha was.
            return Color.FromArgb(r, g, b);
        }

        /// <summary>
        /// Returns a hex color string in full format from the specific media color.
        /// </summary>
        /// <param name="color">Color to convert.</param>
        /// <remarks>The alpha channel is always included.</remarks>
        /// <returns>The hex color string.</returns>
        public static string ColorToHtmlString(System.Windows.Media.Color color)
        {
            // A media colour always has an alpha byte, so this overload always yields the format
            // that includes alpha.
            return ColorToHtmlString(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Returns a hex color string in full or short format from the specific ARGB values.
        /// </summary>
        /// <param name="A">Alpha component.</param>
        /// <param name="R">Red component.</param>
        /// <param name="G">Green component.</param>
        /// <param name="B">Blue component.</param>
        /// <remarks>If the alpha component has a value the full format, else the short format is
        /// returned.</remarks>
        /// <returns>The hex color string.</returns>
        public static string ColorToHtmlString(byte? A, byte R, byte G, byte B)
        {
            // A null alpha selects the short format string; any value, even 0, selects the full
            // one.
            if (A.HasValue)
            {
                return string.Format(ResourceLoader.LookupString(22058), A.Value, R, G, B);
            }
            else
            {
                return string.Format(ResourceLoader.LookupString(22220), R, G, B);
            }
        }

        /// <summary>
        /// Parses a hex color string and retuns the individual (ARGB) values.
        /// </summary>
        /// <param name="value">Color string to parse.</param>
        /// <param name="A">On return contains the alpha component value.</param>
        /// <param name="R">On return contains the red component value.</param>
        /// <param name="G">On return contains the green component value.</param>
        /// <param name="B">On return contains the blue component value.</param>
        /// <remarks>Color strings can be either in short format or in full format including the alpha component.</remarks>
        public static void ParseHtmlColorString(string value, out byte? A, out byte R, out byte G, out byte B)
        {
            if (value.IsNullOrEmpty())
            {
                // Both rejection paths build the same message from resource 22250, filled with the
                // texts of resources 22232 and 22224.
                throw new ArgumentException(ResourceLoader.LookupString(22250).FormatWith(ResourceLoader.LookupString(22232), ResourceLoader.LookupString(22224)));
            }
            else
            {
                int start = 0;
                A = default(byte?);

                // Only the input's length decides the format; the character at index 0 is skipped
                // and never checked.
                if (value.Length == ResourceLoader.LookupString(22224).Length)
                {
                    // Get the alpha portion
                    A = Convert.ToByte(value.Substring(1, 2), 16);
                    // In the long form the alpha takes characters 1–2, so red, green and blue
                    // start at index 3 and occupy 3–4, 5–6 and 7–8.
                    start = 3;
                }
                else if (value.Length != ResourceLoader.LookupString(22232).Length)
                {
                    throw new ArgumentException(ResourceLoader.LookupString(22250).FormatWith(ResourceLoader.LookupString(22232), ResourceLoader.LookupString(22224)));
                }
                else
                {
                    // In the short form A stays null and red starts right after the leading
                    // character.
                    start = 1;
                }

                // Each pair is read as base-16, so a pair that is not valid hex makes
                // Convert.ToByte throw instead of returning a partial result.
                R = Convert.ToByte(value.Substring(start, 2), 16);
                G = Convert.ToByte(value.Substring(start + 2, 2), 16);
                B = Convert.ToByte(value.Substring(start + 4, 2), 16);
            }
        }

        /// <summary>
        /// Returns the nearest <see cref="KnownColor"/> enumarable for the specific color.
        /// </summary>
        /// <param name="color">Color.</param>
        /// <returns>The nearest <see cref="KnownColor"/> enumarable.</returns>
        public static KnownColor GetNearestKnownColor(Color color)
        {
            // -1 marks that no candidate has been scored yet; a real distance is never negative.
            int bestMatch = -1;
            KnownColor kcbest = KnownColor.White;

            foreach (KnownColor kc in Enum.GetValues(typeof(KnownColor)))
            {
                Color c = Color.FromKnownColor(kc);
                string name = ColorTranslator.ToHtml(c);
                // Skips entries whose HTML text is empty or starts with a character that
                // upper-casing changes, such as a lowercase letter, and entries that are not opaque.
                if (string.IsNullOrEmpty(name) || name[0] != name.ToUpper()[0] || c.A != 255)
                {
                    continue;
                }
                int diffR = color.R - c.R;
                int diffG = color.G - c.G;
                int diffB = color.B - c.B;
                // Squared RGB distance with alpha ignored, at most 3 × 255² = 195075, so it cannot
                // overflow an int.
                int diff = (diffR * diffR) + (diffG * diffG) + (diffB * diffB);
                if (diff == 0)
                {
                    // An exact RGB match returns at once, ending the search early.
                    return kc;
                }
                else if (bestMatch == -1)
                {
                    bestMatch = diff;
                    kcbest = kc;
                }
                else if (diff < bestMatch)
                {
                    // The strict less-than keeps the earliest enum entry when two candidates are
                    // equally close.
                    bestMatch = diff;
                    kcbest = kc;
                }
            }
            // White is returned only if every entry was skipped by the filter.
            return kcbest;
        }

        /// <summary>
        /// Returns the name of a color using the current thread's culture.
        /// </summary>
        /// <param name="color">Color to get the name from.</param>
        /// <returns>The name of the color.</returns>
        /// <remarks>The name returned is the nearest .NET <see cref="KnownColor"/> name.</remarks>
        public static string GetColorName(Color color)
        {
            // Uses the UI culture, not the formatting culture, of the calling thread.
            return GetColorName(System.Threading.Thread.CurrentThread.CurrentUICulture, color);
        }

        /// <summary>
        /// Returns the name of a color using the specific culture.
        /// </summary>
        /// <param name="ci">The culture to use when getting the name.</param>
        /// <param name="color">Color to get the name from.</param>
        /// <returns>The name of the color.</returns>
        /// <remarks>The name returned is the nearest .NET <see cref="KnownColor"/> name.</remarks>
        public static string GetColorName(System.Globalization.CultureInfo ci, Color color)
        {
            ColorConverter colorConverter = new ColorConverter();
            // The nearest known colour is rebuilt with Color.FromKnownColor, so the converter
            // receives a named colour and returns text for that name in the given culture rather
            // than an ARGB listing.
            return colorConverter.ConvertToString(null, ci, Color.FromKnownColor(GetNearestKnownColor(color))) as string;
        }

        #endregion
    }
}
