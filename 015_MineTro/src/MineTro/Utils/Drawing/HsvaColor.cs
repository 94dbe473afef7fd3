namespace MineTro.Utils.Drawing
{
    /// <summary>
    /// A color given by hue, saturation, value and alpha, in the scale of its <see cref="HsvScalingMode"/>.
    /// </summary>
    public struct HsvaColor
    {
        public HsvaColor(float hue, float saturation, float value)
            : this(hue, saturation, value, 255f, HsvScalingMode.H360_S100_V100)
        {
        }

        public HsvaColor(float hue, float saturation, float value, float alpha, HsvScalingMode scalingMode)
            : this()
        {
            Hue = hue;
            Saturation = saturation;
            Value = value;
            Alpha = alpha;
            ScalingMode = scalingMode;
        }

        public float Hue { get; private set; }
        public float Saturation { get; private set; }
        public float Value { get; private set; }
        public float Alpha { get; private set; }
        public HsvScalingMode ScalingMode { get; private set; }

        public System.Drawing.Color ToColor()
        {
            return ColorspaceConvertor.HsvaToColor(this);
        }

        public System.Windows.Media.Color ToMediaColor()
        {
            var color = ToColor();
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public void GetArgb(out float alpha, out float red, out float green, out float blue)
        {
            var color = ToColor();
            alpha = color.A;
            red = color.R;
            green = color.G;
            blue = color.B;
        }
    }
}
