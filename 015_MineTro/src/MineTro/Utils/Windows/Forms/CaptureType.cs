namespace MineTro.Utils.Windows.Forms
{
    /// <summary>
    /// The part of the screen that <see cref="Screen.CaptureScreen"/> captures.
    /// </summary>
    public enum CaptureType
    {
        VirtualScreen,
        PrimaryScreen,
        WorkingArea
    }
}
