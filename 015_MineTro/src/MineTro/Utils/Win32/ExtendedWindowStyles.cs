namespace MineTro.Utils.Win32
{
    /// <summary>
    /// Extended window style values of user32.dll.
    /// </summary>
    public static class ExtendedWindowStyles
    {
        public const int GWL_EXSTYLE = -20;
        public const uint WS_EX_LAYERED = 0x00080000;
    }
}
