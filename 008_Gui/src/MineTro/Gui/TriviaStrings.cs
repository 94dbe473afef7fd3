namespace MineTro.Gui
{
    /// <summary>
    /// Texts of exceptions that are not shown to the user, so they are not translated.
    /// </summary>
    internal static class TriviaStrings
    {
        internal const string TextCaretIndexError = "The text caret index lies outside the text.";
    }
}
