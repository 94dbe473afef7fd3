/*
 * Builds a borderless form that paints neither its background nor its content, and shows it
 * without activating it.
 */
using MineTro.Utils.Win32;
using System.Windows.Forms;
namespace MineTro.Utils.Windows.Forms
{
 public class TransparentForm:System.Windows.Forms.Form
 {
  // Constants
  const int WS_EX_TRANSPARENT=0x20;
  const int WS_EX_TOPMOST=0x8; 
  protected override CreateParams CreateParams
  {
   get{
    CreateParams CP=base.CreateParams;
    CP.Style=0;
    CP.ExStyle=WS_EX_TRANSPARENT | WS_EX_TOPMOST;
    return CP;
   }
  }

  protected override void OnPaint(PaintEventArgs e)
  {
   // Do nothing, so nothing will be painted on the form
  }

  protected override void OnPaintBackground(PaintEventArgs e)
  {
   // Do nothing, so the backgroud will be totally transparent  
  }

  public void Show()
  {
   // This method hides Form.Show rather than overriding it, so a call made through a plain Form
   // reference runs the base Show, which activates the window.
   User32.ShowWindow(this.Handle, User32.SW_SHOWNOACTIVATE);
  }
 }

}
