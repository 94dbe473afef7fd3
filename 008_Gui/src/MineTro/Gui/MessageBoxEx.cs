using System.Windows.Forms;

namespace MineTro.GUI
{
    /// <summary>
    /// Shows a message box in front of the program's active window.
    /// </summary>
    public static class MessageBoxEx
    {
        public static DialogResult Show(string text)
        {
            return MessageBox.Show(Form.ActiveForm, text);
        }
    }
}
