// Stand-in for PowerGui (not served by any registry): the user's colour settings for PowerGui's
// windows. ApplyColorScheme gives a window the container background colour; changing that colour
// raises ColorSettingsChanged so that open windows apply it again.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui
{
	public class ControlUserSettings
	{
		static readonly ControlUserSettings _shared = new ControlUserSettings();
		Color _defaultContainerBackgroundColor = SystemColors.Control;

		public static ControlUserSettings Shared
		{
			get { return _shared; }
		}

		public event EventHandler ColorSettingsChanged;

		public Color DefaultContainerBackgroundColor
		{
			get { return _defaultContainerBackgroundColor; }
			set
			{
				if (_defaultContainerBackgroundColor == value)
					return;
				_defaultContainerBackgroundColor = value;
				if (ColorSettingsChanged != null)
					ColorSettingsChanged(this, EventArgs.Empty);
			}
		}

		public void ApplyColorScheme(Control control)
		{
			control.BackColor = _defaultContainerBackgroundColor;
		}
	}
}
