namespace MineTro.Gui
{
    /// <summary>
    /// How a map is presented: edited, shown slide by slide, or walked through topic by topic.
    /// </summary>
    public enum PresentationMode
    {
        Edit,
        Slides,
        Walkthrough
    }
}
