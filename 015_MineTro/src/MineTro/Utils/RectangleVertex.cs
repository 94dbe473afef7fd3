namespace MineTro.Utils {
    /// <summary>
    /// Represents vertices (corners) of a geometric rectangle.
    /// </summary>
    public enum RectangleVertex {

        /// <summary>
        /// The top left corner.
        /// </summary>
        TopLeft = 0,

        /// <summary>
        /// The top right corner.
        /// </summary>
        TopRight = 1,

        /// <summary>
        /// The bottom right corner.
        /// </summary>
        BottomRight = 2,

        /// <summary>
        /// The bottom left corner.
        /// </summary>
        BottomLeft = 3
    }
}
