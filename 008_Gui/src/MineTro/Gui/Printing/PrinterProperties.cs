/*
 * Opens the printer driver's document-properties dialog for a print queue and saves the user's
 * choices as that queue's user print ticket. The current user ticket is converted to a DEVMODE
 * byte buffer, pinned, and passed to DocumentPropertiesW as both input and output with the prompt
 * flag. The same buffer is then converted back into a print ticket.
 */
using System;
using System.Printing;
using System.Printing.Interop;
using System.Runtime.InteropServices;
using System.Windows;

namespace MineTro.Gui.Printing;

static class PrinterProperties
{
    [DllImport("winspool.Drv", EntryPoint = "DocumentPropertiesW", SetLastError = true, 
        ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    private static extern Int32 DocumentProperties(
        IntPtr hwnd,
        IntPtr hPrinter,
        [MarshalAs(UnmanagedType.LPWStr)]string pDeviceName,
        IntPtr pDevModeOutput,
        IntPtr pDevModeInput,
        Int32 fMode
    );

    const Int32 DM_IN_BUFFER = 8;
    const Int32 DM_IN_PROMPT = 4;
    const Int32 DM_OUT_BUFFER = 2;

    public static void Show(Window owner, PrintQueue queue)
    {
        using var converter = new PrintTicketConverter(queue.FullName, queue.ClientPrintSchemaVersion);

        IntPtr handle = new System.Windows.Interop.WindowInteropHelper(owner).Handle;
        PrintTicket result = queue.UserPrintTicket;
                    
        byte[] devModeInput = converter.ConvertPrintTicketToDevMode(
            result,
            BaseDevModeType.UserDefault);
                    
        // The buffer is pinned so the garbage collector cannot move it while native code holds its
        // address.
        GCHandle h1 = GCHandle.Alloc(devModeInput, GCHandleType.Pinned);

        try
        {
            IntPtr pDevModeInput = h1.AddrOfPinnedObject();
            // Input and output share one buffer, so the dialog's edits are written in place into
            // devModeInput, which the next lines convert back.
            IntPtr pDevModeOutput = pDevModeInput;
            // The flags combine to 14: read the given DEVMODE, show the dialog, then write the
            // result to the output buffer.
            DocumentProperties(handle, IntPtr.Zero, queue.FullName, pDevModeOutput, pDevModeInput, DM_IN_BUFFER | DM_IN_PROMPT | DM_OUT_BUFFER);
            queue.UserPrintTicket = converter.ConvertDevModeToPrintTicket(devModeInput);
        }
        finally
        {
            // Unpinning in finally releases the buffer even if the conversion throws.
            h1.Free();
        }
    }
}
