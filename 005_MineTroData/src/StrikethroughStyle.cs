using System;

namespace MineTro.Data
{
    /// <summary>
    /// Specifies the style of strikethrough line(s)
    /// </summary>
    public enum StrikethroughStyle
    {
        /// <summary>
        /// No strikethrough
        /// </summary>
        None,
        /// <summary>
        /// A single strikethrough line
        /// </summary>
        Single,
        /// <summary>
        /// Double strikethrough lines
        /// </summary>
        Double
    }
}
