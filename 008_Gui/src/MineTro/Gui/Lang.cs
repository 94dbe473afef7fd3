namespace MineTro.Gui {
    /// <summary>
    ///     Names of the undo groups opened by the shape commands.
    /// </summary>
    internal static class Lang {
        public const string ChangeShapeZOrder = "Change Shape Order";
        public const string ChangeColoringModeForShape = "Change Coloring Mode";
        public const string SetRainbowAngle = "Set Rainbow Angle";
        public const string SetRainbowAlternating = "Set Rainbow Alternating";
        public const string SetRainbowSaturation = "Set Rainbow Saturation";
        public const string SetRainbowBrightness = "Set Rainbow Brightness";
    }
}
