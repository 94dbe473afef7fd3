namespace MineTro.MainApplication.Resources
{
    /// <summary>
    ///   The program's localizable strings, read from Strings.resx.
    /// </summary>
    public class Strings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("MineTro.MainApplication.Resources.Strings", typeof(Strings).Assembly);
                return resourceMan;
            }
        }

        public static string LicenseKey_InvalidLisenceKey
        {
            get { return ResourceManager.GetString("LicenseKey_InvalidLisenceKey"); }
        }

        public static string UndoEvent_ChangeSelection
        {
            get { return ResourceManager.GetString("UndoEvent_ChangeSelection"); }
        }

        public static string SaveConfirmationSynthesizer_ConfirmSaveChangeThemeMessage
        {
            get { return ResourceManager.GetString("SaveConfirmationSynthesizer_ConfirmSaveChangeThemeMessage"); }
        }

        public static string SaveConfirmationSynthesizer_ConfirmSaveChangeThemeCaption
        {
            get { return ResourceManager.GetString("SaveConfirmationSynthesizer_ConfirmSaveChangeThemeCaption"); }
        }

        public static string DocumentWindow_ImportTheme_ImportSuccess
        {
            get { return ResourceManager.GetString("DocumentWindow_ImportTheme_ImportSuccess"); }
        }

        public static string DocumentWindow_ImportTheme_ImportSuccessMessage
        {
            get { return ResourceManager.GetString("DocumentWindow_ImportTheme_ImportSuccessMessage"); }
        }

        public static string DocumentWindow_ImportTheme_ImportExistErrors
        {
            get { return ResourceManager.GetString("DocumentWindow_ImportTheme_ImportExistErrors"); }
        }

        public static string DocumentWindow_ImportTheme_ImportErrors
        {
            get { return ResourceManager.GetString("DocumentWindow_ImportTheme_ImportErrors"); }
        }

        public static string DocumentWindow_ImportTheme_NotTheme
        {
            get { return ResourceManager.GetString("DocumentWindow_ImportTheme_NotTheme"); }
        }

        public static string ResourceFilesDialogFilter
        {
            get { return ResourceManager.GetString("ResourceFilesDialogFilter"); }
        }

        public static string ThemeFileRawName
        {
            get { return ResourceManager.GetString("ThemeFileRawName"); }
        }

        public static string ThemeFileExtension
        {
            get { return ResourceManager.GetString("ThemeFileExtension"); }
        }
    }
}
