// Stand-in for PowerGui.Controls (not served by any registry): the time editor, a WPF text box that
// shows a time of day as HH:mm, reads back what is typed and raises ValueChanged when it changes.
using System;
using System.Globalization;
using System.Windows.Controls;

namespace PowerGui.Controls
{
	public class TimeEditor : TextBox
	{
		DateTime? value;
		bool showing;

		public event EventHandler ValueChanged;

		public DateTime? NullableValue
		{
			get { return value; }
			set
			{
				this.value = value;
				showing = true;
				Text = value.HasValue ? value.Value.ToString("HH:mm", CultureInfo.InvariantCulture) : "";
				showing = false;
				if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
			}
		}

		public DateTime Value
		{
			get { return value.GetValueOrDefault(); }
		}

		public bool IsNull
		{
			get { return !value.HasValue; }
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			if (showing) return;
			DateTime time;
			if (Text.Trim().Length == 0) value = null;
			else if (DateTime.TryParseExact(Text.Trim(), new[] { "H:mm", "HH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
				value = DateTime.Today + time.TimeOfDay;
			else return;
			if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
		}
	}
}
