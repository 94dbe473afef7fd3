namespace MineTro.Utils.Drawing {
    /// <summary>
    /// Represents HSV scaling modes.
    /// </summary>
    public enum HsvScalingMode {

        /// <summary>
        /// H = [0; 360], S = [0; 100], V = [0; 100]
        /// </summary>
        H360_S100_V100,

        /// <summary>
        /// H = [0; 255], S = [0; 255], V = [0; 255]
        /// </summary>
        H255_S255_V255
    }
}
