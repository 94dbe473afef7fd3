namespace MineTro.Utils.Win32
{
    /// <summary>
    /// Flags of SetLayeredWindowAttributes in user32.dll.
    /// </summary>
    public static class LayeredWindowAttribute
    {
        public const uint LWA_ALPHA = 0x00000002;
    }
}
