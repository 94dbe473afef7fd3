/*
 * Holds an offset vector and a flip flag, set only by the constructor.
 */
using System.Windows;

internal class LinkOffset
{
    public LinkOffset(Vector offset, bool isFlipped)
    {
        Offset = offset;
        IsFlipped = isFlipped;
    }

    public Vector Offset { get; private set; }

    public bool IsFlipped { get; private set; }
}
