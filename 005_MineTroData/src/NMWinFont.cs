/*
 * Holds a font's name, size and bold and italic flags as plain settable values, filled one by one
 * or copied from a System.Drawing.Font.
 */
using System.Drawing;

namespace MineTro.Data
{
    public class NMWinFont
    {
        #region Variables
        private float _size = 0.0f;
        private string _name = null;
        private bool _bold = false;
        private bool _italic = false;
        #endregion

        public NMWinFont()
        { }

        /// <summary>
        /// Copies the four values from the given font, with Size kept in the font's own unit; font
        /// must not be null.
        /// </summary>
        public NMWinFont(Font font)
        {
            Bold = font.Bold;
            Italic = font.Italic;
            Name = font.Name;
            Size = font.Size;
        }

        #region Properties

        public float Size
        {
            get { return _size; }
            set { _size = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public bool Bold
        {
            get { return _bold; }
            set { _bold = value; }
        }
        public bool Italic
        {
            get { return _italic; }
            set { _italic = value; }
        }
        #endregion
   }
}
