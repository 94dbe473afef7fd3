// Stand-in for PowerGui.Controls (not served by any registry): a track bar with a text box that shows
// its value; typing a number in the box moves the bar.
using System.Windows.Forms;

namespace PowerGui.Controls
{
	public class TrackText : UserControl
	{
		readonly TrackBar _track = new TrackBar { Dock = DockStyle.Fill, TickStyle = TickStyle.None };
		readonly TextBox _text = new TextBox { Dock = DockStyle.Right, Width = 40 };

		public TrackText()
		{
			Controls.Add(_track);
			Controls.Add(_text);
			_text.Text = _track.Value.ToString();
			_track.ValueChanged += (sender, e) => _text.Text = _track.Value.ToString();
			_text.TextChanged += (sender, e) =>
			{
				int value;
				if (int.TryParse(_text.Text, out value) && value >= _track.Minimum && value <= _track.Maximum)
					_track.Value = value;
			};
		}
	}
}
