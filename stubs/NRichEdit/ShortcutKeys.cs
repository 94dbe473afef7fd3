// Stand-in for NRichEdit (not served by any registry): the keys a text view handles itself: undo,
// redo (Keys.None leaves them to the view's host) and any key given an action.
using System.Collections.Generic;
using System.Windows.Forms;

namespace NRichEdit
{
	public class ShortcutKeys
	{
		readonly Dictionary<Keys, MethodInvoker> _actions = new Dictionary<Keys, MethodInvoker>();

		public ShortcutKeys()
		{
			KeyUndo = Keys.Control | Keys.Z;
			KeyRedo = Keys.Control | Keys.Y;
		}

		public Keys KeyUndo { get; set; }

		public Keys KeyRedo { get; set; }

		public void Add(Keys keys, MethodInvoker action)
		{
			_actions[keys] = action;
		}

		internal MethodInvoker Find(Keys keys)
		{
			MethodInvoker action;
			return _actions.TryGetValue(keys, out action) ? action : null;
		}
	}
}
