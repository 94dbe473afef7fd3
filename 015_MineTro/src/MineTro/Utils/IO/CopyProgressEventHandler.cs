namespace MineTro.Utils.IO {

    /// <summary>
    /// Represents the method that will handle the copy progress event.
    /// </summary>
    /// <param name="sender">The object that raised the event.</param>
    /// <param name="e">The event data.</param>
    public delegate void CopyProgressEventHandler(object sender, CopyProgressEventArgs e);
}
