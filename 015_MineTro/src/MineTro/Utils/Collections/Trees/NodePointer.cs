namespace MineTro.Utils.Collections.Trees
{
    /// <summary>
    /// The side on which a node hangs from its parent; the root hangs from <see cref="Parent"/>.
    /// </summary>
    internal enum NodePointer
    {
        Parent,
        Left,
        Right
    }
}
