using System;

namespace MineTro.Data
{
    /// <summary>
    /// Specifies the style of underline
    /// </summary>
    public enum UnderlineStyle
    {
        /// <summary>
        /// No underline
        /// </summary>
        None,
        /// <summary>
        /// Single underline
        /// </summary>
        Single,
        /// <summary>
        /// Double underline
        /// </summary>
        Double,
        /// <summary>
        /// Thick single underline
        /// </summary>
        ThickSingle
    }
}
