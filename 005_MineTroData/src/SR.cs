namespace MineTro.Data
{
    /// <summary>
    /// Messages and XML element names of the colour model.
    /// </summary>
    internal static class SR
    {
        internal static class g_GlobalResources
        {
            internal const string ColorSetBaseColorsCountMustBeExactly10 = "A colour set needs exactly 10 base colours.";

            internal const string MediaColorShouldNotHaveAlphaComponent = "The colour should have no alpha component.";

            internal const string UnknownColorBrightness = "Unknown colour brightness: {0}";

            internal const string Color_x_isNotAValue = "Colour {0} is not a value.";
        }

        internal static class XmlNodeName
        {
            internal const string ColorSet = "ColorSet";

            internal const string ColoringModeStyle = "ColoringModeStyle";
        }
    }
}
