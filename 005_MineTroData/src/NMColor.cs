using System.Windows.Media;
using System.Linq;
using System;
using MineTro.Utils.Drawing;
using MineTro.Utils.Logging;

namespace MineTro.Data
{
    /// <summary>
    /// Represents a WPF color or a ThemeColor.
    /// </summary>
    public class NMColor
    {

        private Color? _WpfColor;

        private string _StringValue;

        public NMColor(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                _WpfColor = Colors.Transparent;
                StringValue = ColorHelper.ColorToHtmlString(_WpfColor.Value);
                return;
            }
            if(value.StartsWith("#")) //Treate it as a html color
            {
                byte? alpha;
                byte r, g, b;
                ColorHelper.ParseHtmlColorString(value, out alpha, out r, out g, out b);
                _WpfColor = Color.FromArgb(alpha.HasValue ? alpha.Value : (byte)255, r, g, b);
            }
            else
            {
                string themeColor;
                byte alpha;
                ColorSet.ParseThemeColor(value, out themeColor, out alpha);
                if (!ColorSet.ValidThemeColors.Contains(themeColor))
                {
                    if (!string.Equals(ColorSet.AUTOMATIC, value, StringComparison.OrdinalIgnoreCase))
                        Logger.Shared.Log(LogSeverity.Warning, "Invalid color value: {0}", value);
                    
                    _WpfColor = Colors.Transparent;
                }
            }
            StringValue = value;
        }

        public NMColor(Color color)
        {
            _WpfColor = color;
            StringValue = ColorHelper.ColorToHtmlString(color);
        }

        /// <summary>
        /// This value identifies the original value of the color.
        /// It is either a html color hex string or a theme color string.
        /// 
        /// Do not use this to compare thoughts, since this is the exact original color and it might differ
        /// after serializing, since themes might get changed.
        /// </summary>
        public string StringValue
        {
            get { return _StringValue; }
            private set { _StringValue = value; }
        }

        public bool IsThemeColor
        {
            get
            {
                return _WpfColor == null;
            }
        }

        public Color GetColor(IColorSetProvider provider)
        {
            if (_WpfColor != null)
                return _WpfColor.Value;

            if(provider == null)
                return Colors.Transparent;

            return GetColor(provider.ColorSet);
        }

        public Color GetColor(ColorSet colorSet)
        {
            if (_WpfColor != null)
                return _WpfColor.Value;

            return colorSet.GetColor(StringValue);
        }

        public bool IsAutomatic { get { return StringValue.Equals(ColorSet.AUTOMATIC, StringComparison.OrdinalIgnoreCase); } }

        /// <summary>
        /// Sets the alpha component of the color.
        /// Only possible for theme colors.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the current color is not a theme color.</exception>
        public void SetAlphaOfThemeColor(byte alpha)
        {
            if (!IsThemeColor || IsAutomatic)
                throw new InvalidOperationException();

            StringValue = ColorSet.NormalizeThemeColor(StringValue, alpha);
        }

        /// <summary>
        /// Gets the alpha component of the color.
        /// Only possible for theme colors.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the current color is not a theme color.</exception>
        /// <returns>The alpha component of the color.</returns>
        public byte GetAlphaOfThemeColor()
        {
            if (!IsThemeColor || IsAutomatic)
                throw new InvalidOperationException();

            string themeColor;
            byte alpha;
            ColorSet.ParseThemeColor(StringValue, out themeColor, out alpha);
            return alpha;
        }

        /// <summary>
        /// Gets the the theme color string without the alpha component.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the current color is not a theme color.</exception>
        /// <returns>The theme color without the alpha component.</returns>
        public string GetThemeColorWithoutAlpha()
        {
            if (!IsThemeColor || IsAutomatic)
                throw new InvalidOperationException();

            string themeColor;
            byte alpha;
            ColorSet.ParseThemeColor(StringValue, out themeColor, out alpha);
            return themeColor;
        }
    }
}
