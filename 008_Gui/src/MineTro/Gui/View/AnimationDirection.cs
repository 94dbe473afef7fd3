namespace MineTro.Gui.View
{
    /// <summary>
    /// How a topic's visual changes: it appears (expand), goes away (collapse), moves, or stays.
    /// </summary>
    public enum AnimationDirection
    {
        None,
        Expand,
        Collapse,
        Move
    }
}
