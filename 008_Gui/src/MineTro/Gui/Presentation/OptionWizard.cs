namespace MineTro.Gui.Presentation
{
    /// <summary>
    /// Tags that mark what a slide shows while its content is still being made.
    /// </summary>
    public static class OptionWizard
    {
        /// <summary>
        /// The tag of the wait animation that a slide shows until its image is drawn.
        /// </summary>
        public const string WaitAnimation = "WaitAnimation";
    }
}
