/*
 * Sets a Form's opacity after checking it lies in 0..1. On OS versions at or above OS.WindowsXP it
 * reads the window's extended style, adds the layered style when the alpha is below 255, and sets
 * the alpha through the layered-window attributes; otherwise it falls back to Form.Opacity.
 */
using System;
using System.Windows.Forms;
using MineTro.Utils.Reflection;
using MineTro.Utils.Win32;
using MineTro.Utils.Windows.Forms;

namespace MineTro.Utils.Windows.Forms
{
	public static class UIBugWorkarounds
	{
		/// <summary>Sets the transparency regardless of the OS version and without the use of Vista's DWM.</summary>
		public static void SetFormOpacity(Form form, double opacity)
		{
			if (opacity < 0)
				throw new ArgumentOutOfRangeException("opacity");
			
			if (opacity > 1)
				throw new ArgumentOutOfRangeException("opacity");

			#pragma warning disable 162

			if (System.Environment.OSVersion.Version >= OS.WindowsXP)
			{
				uint flags = WindowNative.GetWindowLong(form.Handle, ExtendedWindowStyles.GWL_EXSTYLE);

				#pragma warning disable 642
				byte alpha = 255;
				uint key;
				uint attributeFlags;
				#pragma warning restore 642

				if ((flags & 0xFFFFFFEC) != 0)
					WindowNative.GetLayeredWindowAttributes(form.Handle, out key, out alpha, out attributeFlags);


				// Opacity is scaled and truncated to a byte: 0.5 gives 127, and 1.0 gives 255.
				byte a = (byte)(opacity * 255);

				uint newFlags = flags;
				if (a != 255)
					newFlags |= ExtendedWindowStyles.WS_EX_LAYERED;

                // At 1.0 a window that is not layered is left untouched. Once a window is layered,
                // the alpha is rewritten on every call, so returning to 1.0 sets alpha 255 and the
                // layered style stays on.
                if (newFlags != flags || (newFlags & ExtendedWindowStyles.WS_EX_LAYERED) != 0)
                {
                    if (newFlags != flags)
                    {
                        WindowNative.SetWindowLong(form.Handle, ExtendedWindowStyles.GWL_EXSTYLE, newFlags);
                    }

                    if ((newFlags & ExtendedWindowStyles.WS_EX_LAYERED) != 0)
                    {
                        WindowNative.SetLayeredWindowAttributes(form.Handle, 0, a, LayeredWindowAttribute.LWA_ALPHA);
                    }
                }

				// Keeps the form reachable until the native calls on its handle have finished.
				GC.KeepAlive(form);

				return;
			}

			#pragma warning restore 162

			form.Opacity = opacity;
		}
	}
}
