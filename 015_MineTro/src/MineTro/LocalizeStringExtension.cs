/*
 * Extension methods that pass a string, with or without a comment, to the shared
 * LocalizedTextManager instance for its localized text.
 */
namespace MineTro
{
    public static class LocalizeStringExtension
    {
        public static string Localize(this string text)
        {
            return LocalizedTextManager.Instance.GetLocalizedText(text, null);
        }


        public static string Localize(this string text, string comment)
        {
            return LocalizedTextManager.Instance.GetLocalizedText(text, comment);
        }
    }
}
