/*
 * Warns, before an upload to the document sharing service, that the document is saved first,
 * because the upload reads the saved file. True when the user goes on.
 */
using System.Windows;

namespace MineTro.Connect
{
    public static class TorneRoSaveWarning
    {
        public static bool QuerySave()
        {
            return MessageBox.Show(Application.Current.MainWindow,
                                   "The document will be saved before it is uploaded.",
                                   "Upload", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK;
        }
    }
}
