/*
 * Managed copy of the Win32 LOGFONT font description, used for passing fonts to native calls.
 */
namespace MineTro.Utils.Drawing
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Sequential layout keeps the fields in declaration order, so reordering them breaks the
    /// native layout; Auto character set picks ANSI or Unicode for the face name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class LOGFONT
    {
        public const int LF_FACESIZE = 32;

        public int lfHeight = 0;
        public int lfWidth = 0;
        public int lfEscapement = 0;
        public int lfOrientation = 0;
        public int lfWeight = 0;
        public byte lfItalic = 0;
        public byte lfUnderline = 0;
        public byte lfStrikeOut = 0;
        public byte lfCharSet = 0;
        public byte lfOutPrecision = 0;
        public byte lfClipPrecision = 0;
        public byte lfQuality = 0;
        public byte lfPitchAndFamily = 0;

        /// <summary>
        /// Marshaled as a fixed buffer of LF_FACESIZE characters inside the structure.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = LF_FACESIZE)]
        public string lfFaceName = string.Empty;

    }
}
