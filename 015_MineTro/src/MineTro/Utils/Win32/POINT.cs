/*
 * Holds an integer x and y position, laid out sequentially so that it matches the Win32 POINT
 * structure when passed to native calls.
 */
using System.Runtime.InteropServices;

namespace MineTro.Utils.Win32
{
    /// <summary>
    /// Models the Win32.POINT structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        /// <summary>
        /// Initializes a new POINT.
        /// </summary>
        /// <param name="x">X-co-ordinate.</param>
        /// <param name="y">Y-co-ordinate.</param>
        public POINT(int x, int y)
        {
            // The declaration order of x then y sets the native layout, and reordering the fields
            // would change what native code reads.
            this.x = x;
            this.y = y;
        }
        
        /// <summary>
        /// Position along the X-axis.
        /// </summary>
        public int x;
        
        /// <summary>
        /// Position along the Y-axis.
        /// </summary>
        public int y;
    }
}
