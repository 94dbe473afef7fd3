// Stand-in for PowerGui.Controls (not served by any registry): the application's key bindings. A view
// hands each command key to HandleKey, which runs the handler bound to that key, if any.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PowerGui.Controls
{
	public class KeyController
	{
		public static readonly KeyController Shared = new KeyController();

		/// <summary>Held down, it turns a view's current mode into its opposite (the hand tool).</summary>
		public Keys InverseModeKey = Keys.Space;

		public readonly Dictionary<Keys, Func<Control, bool>> Handlers = new Dictionary<Keys, Func<Control, bool>>();

		public static bool HandleKey(Control control, Keys keyData)
		{
			Func<Control, bool> handler;
			return Shared.Handlers.TryGetValue(keyData, out handler) && handler(control);
		}
	}
}
