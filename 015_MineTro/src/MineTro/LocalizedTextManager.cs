namespace MineTro
{
    /// <summary>
    /// Looks up the text shown to the user in the language of the user interface. The program's
    /// texts are written in English and no translation table ships with it, so a text is shown as written.
    /// </summary>
    public sealed class LocalizedTextManager
    {
        private static readonly LocalizedTextManager _instance = new LocalizedTextManager();

        private LocalizedTextManager()
        {
        }

        public static LocalizedTextManager Instance
        {
            get { return _instance; }
        }

        /// <param name="text">The English text.</param>
        /// <param name="comment">The translator's note on where the text appears.</param>
        public string GetLocalizedText(string text, string comment)
        {
            return text;
        }
    }
}
