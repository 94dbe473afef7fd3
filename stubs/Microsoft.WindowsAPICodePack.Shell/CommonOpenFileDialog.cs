// Stand-in for the common file dialogs of the Windows API Code Pack (Microsoft.WindowsAPICodePack.Shell),
// which no registry serves: the open dialog, shown as the Windows Forms folder or file dialog.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class CommonOpenFileDialog : IDisposable
    {
        /// <summary>
        /// When set, the dialog picks a folder instead of a file.
        /// </summary>
        public bool IsFolderPicker { get; set; }

        public bool RestoreDirectory { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The picked folder or file, once the dialog returned Ok.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using (var folderDialog = new FolderBrowserDialog { Description = Title })
                {
                    if (folderDialog.ShowDialog() != DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    FileName = folderDialog.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }
            using (var fileDialog = new OpenFileDialog { Title = Title, RestoreDirectory = RestoreDirectory })
            {
                if (fileDialog.ShowDialog() != DialogResult.OK)
                    return CommonFileDialogResult.Cancel;
                FileName = fileDialog.FileName;
                return CommonFileDialogResult.Ok;
            }
        }

        public void Dispose()
        {
        }
    }
}
