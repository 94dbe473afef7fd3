/*
 * Names a shape's four side connection points plus its center, numbered 0 to 4.
 */
using System.Windows;
using MineTro.Utils;

namespace MineTro.Gui.ViewModel
{
    public enum ConnectionPoints
    {
        North = 0,
        East = 1,
        South = 2,
        West = 3,
        Center = 4
    }
}
