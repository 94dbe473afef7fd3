// Stand-in for the Windows Vista task dialog (TaskDialogIndirect in comctl32): shows a plain OK / Cancel message box.
using System;
using System.Windows.Forms;

namespace MineTro.Utils.Gui.TaskDialog
{
    public class VistaTaskDialog
    {
        private const int IdOk = 1, IdCancel = 2;

        public void Reset()
        {
        }

        /// <summary>
        /// Shows the dialog and returns the id of the button pressed; the stand-in has no verification check box.
        /// </summary>
        public int Show(IntPtr hwndOwner, out bool verificationFlagChecked)
        {
            verificationFlagChecked = false;
            var owner = hwndOwner == IntPtr.Zero ? null : new NativeWindow();
            try
            {
                if (owner != null)
                    owner.AssignHandle(hwndOwner);
                return MessageBox.Show(owner, string.Empty, string.Empty, MessageBoxButtons.OKCancel) == DialogResult.OK ? IdOk : IdCancel;
            }
            finally
            {
                if (owner != null)
                    owner.ReleaseHandle();
            }
        }
    }
}
