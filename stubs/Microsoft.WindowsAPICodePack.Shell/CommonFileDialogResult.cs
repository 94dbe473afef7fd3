// Stand-in for the Windows API Code Pack (Microsoft.WindowsAPICodePack.Shell), which no registry
// serves: how a common file dialog was closed.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }
}
