namespace MineTro.Utils.IO {
    /// <summary>
    /// A method that determines whether to cancel the current operation.
    /// </summary>
    /// <returns>True to cancel the current operation.</returns>
    public delegate bool CancelOperation();
}
