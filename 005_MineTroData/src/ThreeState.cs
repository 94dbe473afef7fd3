namespace MineTro.Data
{
    /// <summary>
    /// Specifies three-state setting: Indeterminate, Unchecked and Checked
    /// </summary>
    public enum ThreeState
    {
        /// <summary>
        /// Indeterminate
        /// </summary>
        Indeterminate,
        /// <summary>
        /// Unchecked
        /// </summary>
        Unchecked,
        /// <summary>
        /// Checked
        /// </summary>
        Checked
    }
}
