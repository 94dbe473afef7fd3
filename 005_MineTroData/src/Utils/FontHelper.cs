/*
 * Thin static wrappers: one hands font lookup to FontManager, the other returns a font's family
 * name unchanged.
 */
using System;
using System.Drawing;

namespace MineTro.Data.Utils
{
    public static class FontHelper
    {
        public static Font GetFont(string name, float size)
        {
            return FontManager.GetFont(name, size);
        }

        [System.Obsolete]
        public static string GetMacFontName(Font font)
        {
            return font.FontFamily.Name;
        }
   }
}
